/*
 * Shows a document's properties in a WinForms side panel and handles the list editors in it.
 * Display options such as preview size, scrollbar hiding, scope pill and automatic apply sit in
 * fields; each setter syncs its menu check mark and relayouts only when the value changes. Static
 * helpers walk list items' parent-category chains to decide visibility and indent depth. Combo
 * handlers provide type-to-find through a shared key buffer, prefix filtering, category
 * expand/collapse and cached drop-down widths. A set of combos styled as holding a value outside
 * the allowed list ties IsValueNotInList to the apply and remove styling methods.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PropertyTools.Configuration;
using PropertyTools.Utilities;

namespace PropertyTools.UI
{
    internal sealed partial class PropertyPanelControl : UserControl
    {
        public event EventHandler ApplyRequested;
        public event EventHandler LabelColumnWidthChanged;
        public event EventHandler ScopeChanged;
        public event EventHandler UpdateMassRequested;
        public event EventHandler UpdateRequested;
        public event EventHandler ShowPreviewChanged;
        public event EventHandler ShowDocumentCategoryChanged;
        public event EventHandler HideScrollbarChanged;
        public event EventHandler ApplyPropertiesAutomaticallyChanged;
        public event EventHandler AllowScrollWheelInListsChanged;
        public event EventHandler UseScopePillChanged;
        public event EventHandler UseCategoryColorsForScopePillChanged;
        public event EventHandler ConfigurePropertiesRequested;
        public event EventHandler PropertiesCopyRequested;
        public event EventHandler PropertiesPasteRequested;
        public event EventHandler OpenIPropertiesRequested;

        /// <summary>
        /// Host-supplied callbacks; any of them may be null until the host assigns them.
        /// </summary>
        public Func<bool> CanCopyPropertiesProbe { get; set; }

        public Func<bool> HasPropertiesCacheProbe { get; set; }

        internal ExpressionPickerSourceProbeDelegate ExpressionPickerSource { get; set; }

        internal Func<ExpressionPickerDialog.AutoSizeInfo?> AutoSizeProbe { get; set; }
        internal Action RunAutoSizeCallback { get; set; }
        internal Action DeactivateAutoSizeCallback { get; set; }
        internal Func<IWin32Window> InventorMainWindowProbe { get; set; }

        /// <summary>
        /// Returns false when no probe is set, the cached result during a pass, and otherwise asks
        /// the probe; a null result and a thrown exception both count as inactive, and the
        /// exception is logged so the indicator update keeps going.
        /// </summary>
        private bool IsAutoSizeActiveForCurrentDocument()
        {
            if (AutoSizeProbe == null)
            {
                return false;
            }

            if (m_autoSizeProbeForPass.HasValue)
            {
                return m_autoSizeProbeForPass.Value;
            }

            try
            {
                ExpressionPickerDialog.AutoSizeInfo? info = AutoSizeProbe();
                return info.HasValue && info.Value.Active;
            }
            catch (Exception ex)
            {
                PropertyToolsLog.Write("PropertyPanelControl", "AutoSize probe failed while updating expression indicators.", ex);
                return false;
            }
        }

        /// <summary>
        /// Stores the probe result once, so IsAutoSizeActiveForCurrentDocument returns it without
        /// calling the probe again; callers keep the returned object for the length of one pass.
        /// </summary>
        private IDisposable CacheAutoSizeProbeForPass()
        {
            m_autoSizeProbeForPass = IsAutoSizeActiveForCurrentDocument();
            return new AutoSizeProbeScope(this);
        }

        /// <summary>
        /// Returns 0 when the user never set a width.
        /// </summary>
        public int PersistedLabelColumnWidth
        {
            get { return m_userLabelColumnWidth ?? 0; }
        }

        /// <summary>
        /// Setting true applies PreviewSizeLarge and false applies 0, both through SetPreviewSize.
        /// </summary>
        public bool ShowPreview
        {
            get { return m_previewSize > 0; }
            set { SetPreviewSize(value ? PreviewSizeLarge : 0); }
        }

        /// <summary>
        /// Like the other option setters, returns early when the value is unchanged, so the menu
        /// and layout work runs only on a real change; the menu item is null until the menu is
        /// built.
        /// </summary>
        public bool ApplyPropertiesAutomatically
        {
            get { return m_applyPropertiesAutomatically; }
            set
            {
                if (m_applyPropertiesAutomatically == value)
                {
                    return;
                }

                m_applyPropertiesAutomatically = value;
                if (m_applyPropertiesAutomaticallyMenuItem != null)
                {
                    m_applyPropertiesAutomaticallyMenuItem.Checked = value;
                }
            }
        }

        /// <summary>
        /// Besides the menu check mark, pushes the new setting to every existing editor.
        /// </summary>
        public bool AllowScrollWheelInLists
        {
            get { return m_allowScrollWheelInLists; }
            set
            {
                if (m_allowScrollWheelInLists == value)
                {
                    return;
                }

                m_allowScrollWheelInLists = value;
                if (m_allowScrollWheelInListsMenuItem != null)
                {
                    m_allowScrollWheelInListsMenuItem.Checked = value;
                }

                PropagateScrollWheelSettingToEditors();
            }
        }

        /// <summary>
        /// The category-color menu item is enabled only while the pill is in use, because that
        /// option only affects the pill; visibility and layout then refresh.
        /// </summary>
        public bool UseScopePill
        {
            get { return m_useScopePill; }
            set
            {
                if (m_useScopePill == value)
                {
                    return;
                }

                m_useScopePill = value;
                if (m_useScopePillMenuItem != null)
                {
                    m_useScopePillMenuItem.Checked = value;
                }
                if (m_useCategoryColorsForScopePillMenuItem != null)
                {
                    m_useCategoryColorsForScopePillMenuItem.Enabled = value;
                }

                UpdateScopeControlVisibility();
                UpdateToolPanelLayout();
            }
        }

        /// <summary>
        /// Repaints the scope toggle with the current palette so the change is visible at once.
        /// </summary>
        public bool UseCategoryColorsForScopePill
        {
            get { return m_useCategoryColorsForScopePill; }
            set
            {
                if (m_useCategoryColorsForScopePill == value)
                {
                    return;
                }

                m_useCategoryColorsForScopePill = value;
                if (m_useCategoryColorsForScopePillMenuItem != null)
                {
                    m_useCategoryColorsForScopePillMenuItem.Checked = value;
                }

                ApplyScopeToggleColors(m_currentColors);
            }
        }

        /// <summary>
        /// The getter always returns a value; a null assignment is ignored and leaves the size
        /// unchanged.
        /// </summary>
        internal int? PreviewSize
        {
            get { return m_previewSize; }
            set
            {
                if (value.HasValue)
                {
                    SetPreviewSize(value.Value);
                }
            }
        }

        /// <summary>
        /// Recomputes the scroll range after the category visibility change and before layout, so
        /// the scrollable height matches the rows now shown.
        /// </summary>
        public bool ShowDocumentCategory
        {
            get { return m_showDocumentCategory; }
            set
            {
                if (m_showDocumentCategory == value)
                {
                    return;
                }

                m_showDocumentCategory = value;
                if (m_showDocumentCategoryMenuItem != null)
                {
                    m_showDocumentCategoryMenuItem.Checked = value;
                }

                UpdateDocumentCategoryVisibility();
                UpdateContentScrollRange();
                m_contentPanel?.PerformLayout();
                m_contentPanel?.Invalidate();
            }
        }

        /// <summary>
        /// The flag is forwarded to the content panel only when it is a ScrollbarVisibilityPanel;
        /// padding and scroll range are adjusted in either case.
        /// </summary>
        public bool HideScrollbar
        {
            get { return m_hideScrollbar; }
            set
            {
                if (m_hideScrollbar == value)
                {
                    return;
                }

                m_hideScrollbar = value;
                if (m_hideScrollbarMenuItem != null)
                {
                    m_hideScrollbarMenuItem.Checked = value;
                }

                if (m_contentPanel is ScrollbarVisibilityPanel scrollbarPanel)
                {
                    scrollbarPanel.HideScrollbar = value;
                }

                UpdateContentPanelPaddingForScrollbarMode();
                UpdateContentScrollRange();
                m_contentPanel?.PerformLayout();
                m_contentPanel?.Invalidate();
            }
        }

        /// <summary>
        /// Re-evaluates the apply state because editing read-only files changes whether applying is
        /// allowed.
        /// </summary>
        public bool AllowEditingReadOnlyFiles
        {
            get { return m_allowEditingReadOnlyFiles; }
            set
            {
                if (m_allowEditingReadOnlyFiles == value)
                {
                    return;
                }

                m_allowEditingReadOnlyFiles = value;
                UpdateApplyState();
            }
        }

        /// <summary>
        /// Plain storage with no refresh; the new mode takes effect the next time it is read.
        /// </summary>
        internal MandatoryRelaxMode RelaxMandatoryOnMultiSelect
        {
            get { return m_relaxMandatoryOnMultiSelect; }
            set { m_relaxMandatoryOnMultiSelect = value; }
        }

        internal MandatoryRelaxMode RelaxMandatoryOnSingleComponent
        {
            get { return m_relaxMandatoryOnSingleComponent; }
            set { m_relaxMandatoryOnSingleComponent = value; }
        }

        /// <summary>
        /// An item is visible only if every ancestor category is in expandedCategoryIds; a null set
        /// hides every item that has a parent. Example: an item in category 3, whose parent is
        /// category 1, shows only when both 3 and 1 are expanded. A parent id that is not found as
        /// a category among items ends the walk and counts as visible.
        /// </summary>
        private static bool IsListItemVisible(PropertyPanelListItemDefinition item, IReadOnlyList<PropertyPanelListItemDefinition> items, ISet<int> expandedCategoryIds)
        {
            if (!item.ParentCategoryId.HasValue)
            {
                return true;
            }

            int? parentId = item.ParentCategoryId;
            // Tracks ids already walked so a cycle in parent ids ends the loop instead of spinning
            // forever.
            HashSet<int> visited = new HashSet<int>();
            while (parentId.HasValue && visited.Add(parentId.Value))
            {
                if (expandedCategoryIds == null || !expandedCategoryIds.Contains(parentId.Value))
                {
                    return false;
                }

                // Linear search for the parent category; if none is found, parentId becomes null
                // and the loop ends with the item visible.
                PropertyPanelListItemDefinition parent = null;
                foreach (PropertyPanelListItemDefinition candidate in items)
                {
                    if (candidate.Id == parentId.Value && candidate.IsCategory)
                    {
                        parent = candidate;
                        break;
                    }
                }

                parentId = parent?.ParentCategoryId;
            }

            return true;
        }

        /// <summary>
        /// Null or category-free lists give false.
        /// </summary>
        private static bool HasCategoryItems(IReadOnlyList<PropertyPanelListItemDefinition> items)
        {
            if (items == null)
            {
                return false;
            }

            foreach (PropertyPanelListItemDefinition item in items)
            {
                if (item.IsCategory)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True if any list referenced by the mappings holds a category; mappings without a ListId
        /// and ids missing from LinkedListItemsById are skipped.
        /// </summary>
        private static bool HasCategoryItemsInAnyLinkedList(PropertyPanelPropertyValue property)
        {
            if (property.LinkedListMappings == null || property.LinkedListItemsById == null)
            {
                return false;
            }

            foreach (PropertyPanelLinkedListMapping mapping in property.LinkedListMappings)
            {
                if (!mapping.ListId.HasValue)
                {
                    continue;
                }

                if (property.LinkedListItemsById.TryGetValue(mapping.ListId.Value,
                    out IReadOnlyList<PropertyPanelListItemDefinition> items) && HasCategoryItems(items))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only a non-category item whose Value is exactly the empty string counts; a null Value
        /// does not.
        /// </summary>
        private static bool HasEmptyLeafValue(IReadOnlyList<PropertyPanelListItemDefinition> items)
        {
            if (items == null)
            {
                return false;
            }

            foreach (PropertyPanelListItemDefinition item in items)
            {
                if (!item.IsCategory && item.Value == string.Empty)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Counts the ancestor categories that can be found. Example: item -&gt; category 5 -&gt;
        /// category 2, where 2 has no parent, gives 2. The count stops at a missing parent or at a
        /// repeated id.
        /// </summary>
        private static int GetListItemLevel(PropertyPanelListItemDefinition item, IReadOnlyList<PropertyPanelListItemDefinition> items)
        {
            int level = 0;
            int? parentId = item.ParentCategoryId;
            HashSet<int> visited = new HashSet<int>();
            while (parentId.HasValue && visited.Add(parentId.Value))
            {
                PropertyPanelListItemDefinition parent = null;
                foreach (PropertyPanelListItemDefinition candidate in items)
                {
                    if (candidate.Id == parentId.Value && candidate.IsCategory)
                    {
                        parent = candidate;
                        break;
                    }
                }

                if (parent == null)
                {
                    break;
                }

                level++;
                parentId = parent.ParentCategoryId;
            }

            return level;
        }

        /// <summary>
        /// Refilters from the full option list each time, so deleting characters widens the list
        /// again.
        /// </summary>
        private void ConfiguredCombo_TextUpdate(object sender, EventArgs e)
        {
            if (!(sender is ApplyShortcutComboBox combo) || !(combo.Tag is PropertyPanelPropertyValue property))
            {
                return;
            }

            string[] sourceItems = GetListOptions(property);
            FilterComboItems(combo, sourceItems);
        }

        /// <summary>
        /// Passes the shared buffer and timestamp by ref so the handler can reset and extend them.
        /// </summary>
        private void ConfiguredCombo_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!(sender is ComboBox combo) || !(combo.Tag is PropertyPanelPropertyValue property))
            {
                return;
            }

            HandleComboKeyPress(combo, ref e, ref m_testListFilter, ref m_testListFilterUpdatedUtc);
        }

        /// <summary>
        /// Type-to-find for drop-down lists: printable keys extend a buffer, Backspace trims it and
        /// Escape clears it, then the first item starting with the buffer is selected. Example:
        /// typing "b" and "o" within 1.5 seconds searches "bo"; typing "c" after a 2-second pause
        /// searches "c".
        /// </summary>
        private void HandleComboKeyPress(ComboBox comboBox, ref KeyPressEventArgs e,
            ref string filterBuffer, ref DateTime updatedUtc)
        {
            // Control keys other than Backspace and Escape, such as Enter, are left for the combo
            // to handle.
            if (char.IsControl(e.KeyChar) && e.KeyChar != '\b' && e.KeyChar != '\u001b')
            {
                return;
            }

            // Marks the key as handled so the combo's own single-character search does not also
            // move the selection.
            e.Handled = true;

            DateTime now = DateTime.UtcNow;
            // After 1.5 seconds without a key the buffer starts over, so a later key begins a new
            // search instead of extending an old one.
            if (now - updatedUtc > TimeSpan.FromSeconds(1.5))
            {
                filterBuffer = string.Empty;
            }

            updatedUtc = now;

            // Backspace on an empty buffer leaves it empty, and the jump below then does nothing.
            if (e.KeyChar == '\b')
            {
                if (filterBuffer.Length > 0)
                {
                    filterBuffer = filterBuffer.Substring(0, filterBuffer.Length - 1);
                }
            }
            else if (e.KeyChar == '\u001b')
            {
                filterBuffer = string.Empty;
            }
            else if (!char.IsControl(e.KeyChar))
            {
                filterBuffer += e.KeyChar;
            }

            // After Escape the buffer is empty, so the current selection stays as it is.
            JumpToFirstMatch(comboBox, filterBuffer);
        }

        /// <summary>
        /// FindString does a case-insensitive prefix search from the first item; a match is
        /// selected and the list is opened, while no match beeps and leaves the selection
        /// unchanged. An empty or whitespace-only buffer does nothing.
        /// </summary>
        private static void JumpToFirstMatch(ComboBox comboBox, string filterText)
        {

            if (string.IsNullOrWhiteSpace(filterText))
            {
                return;
            }

            int index = comboBox.FindString(filterText);
            if (index >= 0)
            {
                comboBox.SelectedIndex = index;
                comboBox.DroppedDown = true;
            }
            else
            {
                System.Media.SystemSounds.Beep.Play();
            }
        }

        /// <summary>
        /// Narrows a typed combo's items to the options starting with the text the user typed, then
        /// restores text, caret and selection, which the item reset would otherwise disturb.
        /// </summary>
        private void FilterComboItems(ApplyShortcutComboBox comboBox, string[] sourceItems)
        {
            if (m_isFiltering || m_isLoading)
            {
                return;
            }

            // When text is selected, as after auto-completion, only the part before the caret
            // counts as typed. Example: text "Steel" with "el" selected and caret at 3 gives the
            // prefix "Ste".
            string currentText = comboBox.Text;
            int caretPosition = comboBox.SelectionStart;
            int selectionLength = comboBox.SelectionLength;
            // The length check keeps Substring in range if the caret is past the end of the text.
            string normalizedPrefix = selectionLength > 0 && caretPosition <= currentText.Length
                ? currentText.Substring(0, caretPosition)
                : currentText;

            List<string> filteredItems = new List<string>();
            foreach (string item in sourceItems)
            {
                // An empty or whitespace prefix keeps every option, so clearing the text shows the
                // full list.
                if (string.IsNullOrWhiteSpace(normalizedPrefix) ||
                    item.StartsWith(normalizedPrefix, StringComparison.OrdinalIgnoreCase))
                {
                    filteredItems.Add(item);
                }
            }

            // Set inside try/finally so an exception during the rewrite cannot leave filtering
            // switched off for good.
            m_isFiltering = true;
            try
            {
                bool wasDroppedDown = comboBox.DroppedDown;

                comboBox.BeginUpdate();
                comboBox.Items.Clear();
                comboBox.Items.AddRange(filteredItems.ToArray());
                comboBox.EndUpdate();

                // The item set changed, so the drop-down width is recomputed against the new
                // longest entry.
                UpdateComboDropDownWidth(comboBox);

                // Opens the list only when it was closed and nothing is selected, so a matching
                // selection is not hidden by a drop-down popping open.
                if (!wasDroppedDown && comboBox.SelectedIndex < 0)
                {
                    comboBox.DroppedDown = true;
                }

                comboBox.Text = currentText;
                comboBox.SelectionStart = caretPosition;
                comboBox.SelectionLength = selectionLength;

                // Puts the mouse pointer back to the default arrow after the drop-down was opened.
                Cursor.Current = Cursors.Default;
            }
            finally
            {
                m_isFiltering = false;
            }
        }

        /// <summary>
        /// A committed category row toggles expansion instead of counting as an edit; the toggle is
        /// deferred with BeginInvoke so it runs after the combo finishes its own selection
        /// handling.
        /// </summary>
        private void ConfiguredComboBox_SelectionChangeCommitted(object sender, EventArgs e)
        {
            if (sender is ApplyShortcutComboBox comboBox &&
                comboBox.SelectedItem is ComboListItem categoryItem &&
                categoryItem.IsCategory)
            {
                BeginInvoke(new Action(() => ToggleComboCategory(comboBox, categoryItem)));
                return;
            }

            // Marks the panel as edited and refreshes dependent linked-list rows before the
            // not-in-list check below.
            m_hasUserEditedValues = true;
            RefreshLinkedListRowsFromEditors(sender as Control);

            // Clear NotInList styling when the user selects a new value.
            if (sender is ApplyShortcutComboBox asc && asc.NotInList)
            {
                PropertyToolsLog.WriteAlways("ConfiguredComboBox_SelectionChangeCommitted",
                    $"Clearing NotInList for value='{asc.NotInListDisplayText}'  selIdx={asc.SelectedIndex}");
                // Deferred so the restyling runs after the combo completes the commit; it restores
                // the palette colors and regular font, drops the combo from the not-in-list set,
                // then lets the owning row re-check its compliance.
                BeginInvoke(new Action(() =>
                {
                    m_notInListCombos.Remove(asc);
                    asc.NotInList = false;
                    asc.NotInListDisplayText = null;
                    asc.BackColor = m_currentColors.ComboBoxBackground;
                    asc.ForeColor = m_currentColors.ComboBoxForeground;
                    asc.Font = UiFontCache.Get("Segoe UI", PropertyValueFontSize, FontStyle.Regular);
                    asc.Invalidate();
                    foreach (ConfiguredPropertyRow row in m_configuredPropertyRows)
                    {
                        if (ReferenceEquals(row.ComboBox, asc))
                        {
                            TryTransitionCompliantRow(row);
                            break;
                        }
                    }
                    PropertyToolsLog.WriteAlways("ConfiguredComboBox_SelectionChangeCommitted",
                        "NotInList cleared via BeginInvoke");
                }));
            }
        }

        private void ConfiguredComboBox_MouseUp(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// While the list is open, Enter or Space on a category row toggles that category instead
        /// of committing it.
        /// </summary>
        private void ConfiguredComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Return && e.KeyCode != Keys.Space)
            {
                return;
            }

            if (sender is ApplyShortcutComboBox comboBox && comboBox.DroppedDown &&
                comboBox.SelectedItem is ComboListItem categoryItem && categoryItem.IsCategory)
            {
                // SuppressKeyPress keeps the key from reaching KeyPress, so Space is not appended
                // to the type-to-find buffer.
                e.Handled = true;
                e.SuppressKeyPress = true;
                BeginInvoke(new Action(() => ToggleComboCategory(comboBox, categoryItem)));
            }
        }

        /// <summary>
        /// Flips the expansion of a category and rebuilds the combo's items; a category item
        /// without a CategoryId does nothing.
        /// </summary>
        private void ToggleComboCategory(ApplyShortcutComboBox comboBox, ComboListItem categoryItem)
        {
            if (!categoryItem.CategoryId.HasValue)
            {
                return;
            }

            // HashSet.Add returns false when the id is already present, so one call expands a
            // collapsed category and collapses an expanded one.
            if (!comboBox.ExpandedCategoryIds.Add(categoryItem.CategoryId.Value))
            {
                comboBox.ExpandedCategoryIds.Remove(categoryItem.CategoryId.Value);
            }

            // Captured before the rebuild because ResetComboItems replaces the items, and the
            // value is selected again afterward.
            string selectedValue = GetComboSelectedValue(comboBox);
            if (comboBox.Tag is PropertyPanelPropertyValue property)
            {
                ResetComboItems(comboBox, GetComboListItems(property, comboBox.ExpandedCategoryIds));
                SetComboText(comboBox, selectedValue, true);
                // Keeps the list open so the user sees the newly shown or hidden children.
                comboBox.DroppedDown = true;
            }
            else
            {
                // Without a property tag there is no list to rebuild, so the selection is simply
                // cleared.
                comboBox.SelectedIndex = -1;
            }

            UpdateApplyState();
        }

        private void ConfiguredEditor_Leave(object sender, EventArgs e)
        {
            RefreshLinkedListRowsFromEditors(sender as Control);
        }

        private void ComboBox_DropDown(object sender, EventArgs e)
        {
            if (sender is ComboBox comboBox)
            {
                UpdateComboDropDownWidth(comboBox);
            }
        }

        /// <summary>
        /// Sets DropDownWidth to fit the widest item or current text, limited by the space to the
        /// right edge of the screen's working area. A cheap signature is checked first, so repeated
        /// drop-downs skip text measuring unless something changed.
        /// </summary>
        private void UpdateComboDropDownWidth(ComboBox comboBox)
        {
            if (comboBox == null)
            {
                return;
            }

            int itemCount = comboBox.Items.Count;
            int longestItemLength = 0;
            foreach (object item in comboBox.Items)
            {
                int itemLength = GetComboItemDisplayText(item).Length;
                if (itemLength > longestItemLength)
                {
                    longestItemLength = itemLength;
                }
            }

            string currentText = comboBox.Text ?? string.Empty;

            int screenX = 0;
            int workingAreaRight = 0;
            // Without a window handle there is no screen position, so the zeros below disable the
            // screen-edge limit.
            bool handleCreated = comboBox.IsHandleCreated;
            if (handleCreated)
            {
                Rectangle workingArea = Screen.FromControl(comboBox).WorkingArea;
                screenX = comboBox.PointToScreen(Point.Empty).X;
                workingAreaRight = workingArea.Right;
            }

            // The cached width is reused only when item count, longest text length, font instance,
            // width, text, screen position and working-area edge all match the last computation.
            if (m_comboDropDownWidthCache.TryGetValue(comboBox, out ComboDropDownWidthCache cached) &&
                cached.ItemCount == itemCount &&
                cached.LongestItemLength == longestItemLength &&
                ReferenceEquals(cached.Font, comboBox.Font) &&
                cached.Width == comboBox.Width &&
                string.Equals(cached.Text, currentText, StringComparison.Ordinal) &&
                cached.ScreenX == screenX &&
                cached.WorkingAreaRight == workingAreaRight)
            {
                if (comboBox.DropDownWidth != cached.DropDownWidth)
                {
                    comboBox.DropDownWidth = cached.DropDownWidth;
                }

                return;
            }

            int maxWidth = comboBox.Width;
            foreach (object item in comboBox.Items)
            {
                string displayText = GetComboItemDisplayText(item);
                // Each entry gets 24 extra pixels added to its measured width.
                int itemWidth = TextRenderer.MeasureText(
                    displayText,
                    comboBox.Font,
                    Size.Empty,
                    TextFormatFlags.NoPadding | TextFormatFlags.SingleLine).Width + 24;

                maxWidth = Math.Max(maxWidth, itemWidth);
            }

            if (!string.IsNullOrEmpty(currentText))
            {
                int currentTextWidth = TextRenderer.MeasureText(
                    currentText,
                    comboBox.Font,
                    Size.Empty,
                    TextFormatFlags.NoPadding | TextFormatFlags.SingleLine).Width + 24;

                maxWidth = Math.Max(maxWidth, currentTextWidth);
            }

            // More items than MaxDropDownItems means the list shows a vertical scrollbar, so its
            // width is added.
            if (itemCount > comboBox.MaxDropDownItems)
            {
                maxWidth += SystemInformation.VerticalScrollBarWidth;
            }

            if (handleCreated)
            {
                // The space runs from the combo's left edge to 8 pixels short of the working
                // area's right edge, but is never less than the combo's own width. Example: combo
                // width 150 at screen x 1700, edge 1920 gives 212, so a 324-pixel item is cut to
                // 212.
                int availableWidth = Math.Max(comboBox.Width, workingAreaRight - screenX - 8);
                maxWidth = Math.Min(maxWidth, availableWidth);
            }

            // The drop-down is never narrower than the combo itself.
            int minimumWidth = Math.Max(comboBox.Width, maxWidth);
            comboBox.DropDownWidth = minimumWidth;
            m_comboDropDownWidthCache[comboBox] = new ComboDropDownWidthCache
            {
                ItemCount = itemCount,
                LongestItemLength = longestItemLength,
                Font = comboBox.Font,
                Width = comboBox.Width,
                Text = currentText,
                ScreenX = screenX,
                WorkingAreaRight = workingAreaRight,
                DropDownWidth = minimumWidth
            };
        }

        /// <summary>
        /// Light and dark palettes each have their own attention colors, chosen by
        /// IsDarkThemePalette.
        /// </summary>
        private Color GetAttentionBackgroundColor()
        {
            if (!IsDarkThemePalette())
            {
                return s_notInListBackColor;
            }

            return s_attentionBackColorDark;
        }

        private Color GetAttentionForegroundColor()
        {
            if (!IsDarkThemePalette())
            {
                return s_notInListForeColor;
            }

            return s_attentionForeColorDark;
        }

        /// <summary>
        /// Not-in-list styling uses the attention colors.
        /// </summary>
        private Color GetNotInListBackgroundColor()
        {
            return GetAttentionBackgroundColor();
        }

        private Color GetNotInListForegroundColor()
        {
            return GetAttentionForegroundColor();
        }

        /// <summary>
        /// True when a list-only property holds a value outside its allowed list. Expression edit
        /// mode and material selectors are exempt. The value comes from the first editor present:
        /// combo, tree, text box, else the stored text. The literal "*varies*" is never flagged.
        /// Comparison is ordinal, so "steel" typed into a text box with ListValues {"Steel"} is
        /// flagged.
        /// </summary>
        private static bool IsValueNotInList(ConfiguredPropertyRow row)
        {
            if (row?.Property == null || !row.Property.ListOnly || row.IsExpressionEditMode)
            {
                return false;
            }

            if (IsMaterialSelectorProperty(row.Property))
            {
                return false;
            }

            string value;
            if (row.ComboBox != null)
            {
                value = GetComboSelectedValue(row.ComboBox) ?? string.Empty;
            }
            else if (row.TreeDropDown != null)
            {
                value = row.TreeDropDown.SelectedValue ?? string.Empty;
            }
            else if (row.TextBox != null)
            {
                value = row.TextBox.Text ?? string.Empty;
            }
            else
            {
                value = row.Property.TextValue ?? string.Empty;
            }

            if (string.Equals(value, "*varies*", StringComparison.Ordinal))
            {
                return false;
            }

            // An empty editor falls back to the property's stored text; if that is also empty, the
            // result depends only on AllowBlank.
            if (string.IsNullOrEmpty(value))
            {
                value = row.Property.TextValue ?? string.Empty;
            }

            if (string.IsNullOrEmpty(value))
            {
                return !row.Property.AllowBlank;
            }

            if (row.ComboBox != null && FindComboValueIndex(row.ComboBox, value) >= 0)
            {
                return false;
            }

            // Linked-list properties accept a value found in any of their linked lists; other
            // properties check ListValues only.
            if (row.Property.HasLinkedList)
            {
                if (row.Property.LinkedListValuesById != null)
                {
                    foreach (IReadOnlyList<string> vals in row.Property.LinkedListValuesById.Values)
                    {
                        foreach (string v in vals)
                        {
                            if (string.Equals(v, value, StringComparison.Ordinal))
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            else if (row.Property.ListValues != null)
            {
                foreach (string v in row.Property.ListValues)
                {
                    if (string.Equals(v, value, StringComparison.Ordinal))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Marks a combo as holding a value outside its list; with styleAsInvalid false, the flag
        /// and display text are set but colors stay and the combo is not added to the set.
        /// </summary>
        private void ApplyNotInListStylingCombo(ComboBox comboBox, string textValue, bool styleAsInvalid = true)
        {
            if (comboBox == null)
            {
                return;
            }

            string safeValue = textValue ?? string.Empty;

            if (comboBox is ApplyShortcutComboBox applyShortcutCombo)
            {
                // The normal background is saved only on the first transition, so repeated calls
                // cannot save the invalid color as the normal one.
                if (!applyShortcutCombo.NotInList)
                {
                    applyShortcutCombo.NormalBackColor = comboBox.BackColor;
                    applyShortcutCombo.NotInList = true;
                }

                applyShortcutCombo.NotInListDisplayText = safeValue;
            }

            if (!styleAsInvalid)
            {
                comboBox.Invalidate();
                return;
            }

            Color invalidBack = GetNotInListBackgroundColor();
            Color invalidFore = GetNotInListForegroundColor();
            // Already showing the invalid colors and shared font, so it only makes sure the combo
            // is in the set and skips the repaint.
            if (comboBox is ApplyShortcutComboBox &&
                comboBox.BackColor == invalidBack &&
                comboBox.ForeColor == invalidFore &&
                ReferenceEquals(comboBox.Font, s_notInListFont))
            {
                m_notInListCombos.Add(comboBox);
                return;
            }

            comboBox.BackColor = invalidBack;
            comboBox.ForeColor = invalidFore;
            comboBox.Font = s_notInListFont;
            m_notInListCombos.Add(comboBox);
            comboBox.Invalidate();
        }

        /// <summary>
        /// Only combos in the not-in-list set are reset; the drop-down style is set from listOnly,
        /// DropDownList when true, and the palette colors and regular font are restored.
        /// </summary>
        private void RemoveNotInListStylingCombo(ComboBox comboBox, bool listOnly)
        {
            if (comboBox == null)
            {
                return;
            }

            if (m_notInListCombos.Remove(comboBox))
            {
                if (comboBox is ApplyShortcutComboBox applyShortcutCombo)
                {
                    applyShortcutCombo.NotInList = false;
                    applyShortcutCombo.NotInListDisplayText = null;
                }

                comboBox.DropDownStyle = listOnly ? ComboBoxStyle.DropDownList : ComboBoxStyle.DropDown;
                comboBox.BackColor = m_currentColors.ComboBoxBackground;
                comboBox.ForeColor = m_currentColors.ComboBoxForeground;
                comboBox.Font = UiFontCache.Get("Segoe UI", PropertyValueFontSize, FontStyle.Regular);
            }
        }
    }
}
