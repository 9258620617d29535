/*
 * Fills, themes, lays out and owner-draws the drop-down editors of a property panel whose rows
 * live in m_propertyTable and m_configuredPropertyRows. Item lists come from a property's list
 * definitions; categorized lists are flattened into indented entries with expand or collapse
 * prefixes. The ResetComboItems overloads replace items only when the contents differ, so an
 * unchanged list keeps its selection. SetComboText selects by exact ordinal value and handles
 * values missing from the list, while layout and drawing read shared state such as m_currentColors
 * and m_notInListCombos. Changes made by code on ApplyShortcutComboBox editors run between
 * BeginProgrammaticUpdate and EndProgrammaticUpdate.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using PropertyTools.Configuration;
using PropertyTools.Utilities;

namespace PropertyTools.UI
{
    internal sealed partial class PropertyPanelControl : UserControl
    {
        /// <summary>
        /// Prefixes put before category entries in categorized lists; GetCategorizedComboListItems
        /// picks the expanded one when the category id is in the expanded set, and the collapsed
        /// one otherwise.
        /// </summary>
        private const string CategoryListItemPrefix = "[+] ";
        private const string ExpandedCategoryListItemPrefix = "[-] ";
        private const int LabelColumnWidth = 108;
        private const int LabelColumnMinWidth = 72;
        private const int LabelResizeHandleWidth = 8;
        private const int GroupHeaderRowHeight = 28;
        private const int GroupSeparatorRowHeight = 10;
        private const int PropertyRowHeight = 28;
        private const float PropertyLabelFontSize = 8.5f;
        private const float PropertyValueFontSize = 8.5f;
        /// <summary>
        /// Fixed row positions in m_propertyTable; configured property rows start at
        /// ConfiguredPropertiesStartRowIndex.
        /// </summary>
        private const int Group1HeaderRowIndex = 0;
        private const int DescriptionRowIndex = 1;
        private const int AuthorRowIndex = 2;
        private const int Group2HeaderRowIndex = 3;
        private const int TestListRowIndex = 4;
        private const int TestComboRowIndex = 5;
        private const int TestBoolRowIndex = 6;
        private const int MassRowIndex = 7;
        private const int ConfiguredPropertiesStartRowIndex = 8;
        private const int PreviewSizeSmall = 90;
        private const int PreviewSizeMedium = 140;
        private const int PreviewSizeLarge = 200;
        private const char TooltipBoldLineMarker = '\u0002';

        private bool m_isFiltering;
        private bool m_isResizingLabelColumn;
        private bool m_isUpdateButtonHovered;
        private bool m_isMenuButtonHovered;
        private bool m_applyPropertiesAutomatically;
        private bool m_allowScrollWheelInLists;
        private bool m_syncingScopeControls;
        private MandatoryRelaxMode m_relaxMandatoryOnSingleComponent;
        private bool m_isRefreshingLinkedLists;
        private bool m_layoutRefreshPending;
        private bool m_mandatoryAccentActive;
        private int m_labelResizeStartScreenX;
        private int m_labelResizeStartWidth;
        private DateTime m_testListFilterUpdatedUtc;
        private Panel m_headerPanel;
        private Label m_headerLabel;
        private Panel m_headerAccentPanel;
        private Panel m_toolPanel;
        private Button m_updateButton;
        private Button m_menuButton;
        private ThemedSegmentedToggle m_scopeToggle;
        private RadioButton m_activeDocumentRadioButton;
        private RadioButton m_selectedComponentRadioButton;
        private Label m_authorLabel;
        private Panel m_authorEditorPanel;
        private Label m_descriptionLabel;
        private Panel m_descriptionEditorPanel;
        private Label[] m_propertyLabels;
        private Label m_testBoolLabel;
        private Label m_testComboLabel;
        private Panel m_testComboEditorPanel;
        private Label m_testListLabel;
        private Panel m_testListEditorPanel;
        private Label m_thumbnailLabel;
        private Label m_documentCategoryLabel;
        private Button m_group1ToggleButton;
        private Button m_group2ToggleButton;
        private Label m_group1HeaderLabel;
        private Label m_group2HeaderLabel;
        private ContextMenuStrip m_menuContextMenu;
        private ToolStripMenuItem m_previewLargeMenuItem;
        private ToolStripMenuItem m_previewMediumMenuItem;
        private ToolStripMenuItem m_previewSmallMenuItem;
        private ToolStripMenuItem m_previewNoneMenuItem;
        private ToolStripMenuItem m_showDocumentCategoryMenuItem;
        private ToolStripMenuItem m_hideScrollbarMenuItem;
        private ToolStripMenuItem m_applyPropertiesAutomaticallyMenuItem;
        private ToolStripMenuItem m_allowScrollWheelInListsMenuItem;
        private ToolStripMenuItem m_useScopePillMenuItem;
        private ToolStripMenuItem m_useCategoryColorsForScopePillMenuItem;
        private ToolStripMenuItem m_copyFileNameMenuItem;
        private ToolStripMenuItem m_copyFilePathOnlyMenuItem;
        private ToolStripMenuItem m_copyFilePathMenuItem;
        private ToolStripMenuItem m_openInExplorerMenuItem;
        private ToolStripMenuItem m_propertiesCopyMenuItem;
        private ToolStripMenuItem m_propertiesPasteMenuItem;
        private ToolStripMenuItem m_openIPropertiesMenuItem;
        private ContextMenuStrip m_targetFileContextMenu;
        private Panel m_separator;
        private Panel m_labelResizeHandle;
        private Panel m_bottomPanel;
        private Label m_noDocumentLabel;
        private Button m_applyButton;
        private Panel m_previewContainer;
        private Panel m_previewSpacer;
        private bool m_showDocumentCategory;
        private Font m_applyButtonPendingFont;
        private Bitmap m_notInListSourceImage;
        private Bitmap m_typeConflictSourceImage;
        private Bitmap m_mandatorySourceImage;
        private ExpressionPickerDialog m_expressionPickerDialog;
        private bool? m_autoSizeProbeForPass;

        /// <summary>
        /// Win32 constants: the RDW_ flags
        /// tell RedrawWindow to invalidate, erase, include child windows and repaint at once.
        /// </summary>
        private const uint RDW_INVALIDATE = 0x0001;
        private const uint RDW_ERASE = 0x0004;
        private const uint RDW_ALLCHILDREN = 0x0080;
        private const uint RDW_UPDATENOW = 0x0100;

        /// <summary>
        /// Rebuilds the material list of the row that owns the changed library combo, restores the
        /// row's saved material if the new library offers it, and then reports the edit. Only the
        /// first matching row is handled. Example: the saved value splits to material "Steel"; if
        /// the new library's list holds "Steel", it stays selected; otherwise the first entry is
        /// chosen.
        /// </summary>
        private void MaterialLibraryComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_isLoading || !(sender is ApplyShortcutComboBox libraryComboBox))
                return;

            foreach (ConfiguredPropertyRow row in m_configuredPropertyRows)
            {
                // Matches the row by reference to the sending library combo; rows without a
                // material combo cannot be repopulated and are skipped.
                if (!ReferenceEquals(row.MaterialLibraryComboBox, libraryComboBox) || row.MaterialComboBox == null)
                    continue;

                // The material to restore comes from the property's stored TextValue, not from the
                // material combo's current text, so the saved choice is the one kept.
                var selection = SplitMaterialSelectorValue(row.Property.TextValue);
                string selectedLibrary = GetComboSelectedValue(libraryComboBox);
                ResetComboItems(row.MaterialComboBox, GetMaterialNamesForLibrary(selectedLibrary));
                // The match is exact and ordinal through FindComboValueIndex; a blank saved
                // material or a missing one falls back to index 0, and an empty list leaves
                // nothing selected.
                if (!string.IsNullOrWhiteSpace(selection.Item2) && FindComboValueIndex(row.MaterialComboBox, selection.Item2) >= 0)
                    SetComboText(row.MaterialComboBox, selection.Item2);
                else if (row.MaterialComboBox.Items.Count > 0)
                    row.MaterialComboBox.SelectedIndex = 0;

                // The edit is reported with the library combo as sender, and the return stops the
                // search after the one owning row.
                EditorValueChanged(sender, e);
                return;
            }
        }

        /// <summary>
        /// Sets theme colours and flat style on a combo; combos shown as not-in-list keep their own
        /// colours.
        /// </summary>
        private void ApplyComboTheme(ComboBox comboBox, PanelColors colors)
        {
            // NormalBackColor follows the theme whenever the combo reports NotInList, even when
            // the combo is not tracked in m_notInListCombos.
            if (comboBox is ApplyShortcutComboBox customCombo && customCombo.NotInList)
                customCombo.NormalBackColor = customCombo.IsReadOnly ? colors.ReadOnlyTextBoxBackground : colors.ComboBoxBackground;

            // Tracked not-in-list combos return here, so their warning colours are not overwritten
            // by the normal theme colours below.
            if (m_notInListCombos.Contains(comboBox))
                return;

            bool isReadOnly = comboBox is ApplyShortcutComboBox applyShortcutComboBox && applyShortcutComboBox.IsReadOnly;
            comboBox.BackColor = isReadOnly ? colors.ReadOnlyTextBoxBackground : colors.ComboBoxBackground;
            comboBox.ForeColor = isReadOnly ? GetReadOnlyEditorTextColor(colors) : colors.ComboBoxForeground;
            comboBox.FlatStyle = FlatStyle.Flat;

            // ApplyShortcutComboBox repaints through RefreshVisualState; plain combos just
            // invalidate.
            if (comboBox is ApplyShortcutComboBox refreshCombo)
                refreshCombo.RefreshVisualState();
            else
                comboBox.Invalidate();
        }

        /// <summary>
        /// Applies the shared combo metrics to every configured row and returns true only if some
        /// row height or editor bounds really changed. Each row caches the last applied width, host
        /// height, inset and combo height, so rows whose values are all unchanged are skipped.
        /// </summary>
        private bool ApplyComboLayoutProfile()
        {
            (int rowHeight, int hostHeight, int topInset, int comboHeight) metrics = GetComboLayoutMetrics();
            int rowHeight = metrics.rowHeight;
            int hostHeight = metrics.hostHeight;
            int topInset = metrics.topInset;
            int comboHeight = metrics.comboHeight;
            bool changed = false;

            foreach (ConfiguredPropertyRow row in m_configuredPropertyRows)
            {
                // A row's TreeDropDown takes precedence over its ComboBox; rows with neither have
                // no combo layout.
                Control combo = row.TreeDropDown != null ? (Control)row.TreeDropDown : row.ComboBox;
                if (combo == null)
                    continue;

                // Rows whose label is hidden get height 0, which collapses them in the table.
                changed |= ApplyComboRowHeight(row.RowIndex, row.Label.Visible ? rowHeight : 0);

                // Leaves one pixel on each side, matching the x offset of 1 in ApplyComboLayout;
                // example: a host 200 pixels wide gives 198, and widths under 2 clamp to 0.
                int targetWidth = Math.Max(0, row.EditorHost.ClientSize.Width - 2);
                if (row.AppliedComboHostWidth != targetWidth
                    || row.AppliedComboHostHeight != hostHeight
                    || row.AppliedComboTopInset != topInset
                    || row.AppliedComboHeight != comboHeight)
                {
                    row.AppliedComboHostWidth = targetWidth;
                    row.AppliedComboHostHeight = hostHeight;
                    row.AppliedComboTopInset = topInset;
                    row.AppliedComboHeight = comboHeight;
                    ApplyComboLayout(row.EditorHost, combo, hostHeight, topInset, comboHeight);
                    changed = true;
                }
            }

            return changed;
        }

        /// <summary>
        /// Writes a row height only when it differs, so the result is true only on a real change;
        /// an index outside RowStyles is ignored and returns false.
        /// </summary>
        private bool ApplyComboRowHeight(int rowIndex, int rowHeight)
        {
            if (rowIndex < 0 || rowIndex >= m_propertyTable.RowStyles.Count)
                return false;

            if (m_propertyTable.RowStyles[rowIndex].Height != rowHeight)
            {
                m_propertyTable.RowStyles[rowIndex].Height = rowHeight;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sizes the host panel, then places the combo inside it. Example: host client width 150,
        /// topInset 3, comboHeight 22 gives bounds (1, 3, 148, 22).
        /// </summary>
        private static void ApplyComboLayout(Panel hostPanel, Control comboBox, int hostHeight, int topInset, int comboHeight)
        {
            if (hostPanel == null || comboBox == null)
                return;

            ApplyShortcutComboBox applyComboBox = comboBox as ApplyShortcutComboBox;
            // Only ApplyShortcutComboBox gets the programmatic-update bracket; other controls such
            // as a tree drop-down are just resized.
            applyComboBox?.BeginProgrammaticUpdate();
            try
            {
                hostPanel.Height = hostHeight;
                comboBox.SetBounds(1, topInset, Math.Max(0, hostPanel.ClientSize.Width - 2), comboHeight);
            }
            finally
            {
                // In finally, so the combo leaves programmatic-update mode even if setting the
                // bounds throws.
                applyComboBox?.EndProgrammaticUpdate();
            }
        }

        /// <summary>
        /// Owner-draws one combo entry with theme colours: read-only combos use read-only colours,
        /// and hover colours apply only to the highlighted entry of an open list.
        /// </summary>
        private void ComboBox_DrawItem(object sender, DrawItemEventArgs e)
        {
            if (!(sender is ComboBox comboBox))
                return;

            // A negative index means there is no item to draw, so only the background is filled.
            if (e.Index < 0)
            {
                var background = comboBox is ApplyShortcutComboBox applyComboBox && applyComboBox.IsReadOnly
                    ? m_currentColors.ReadOnlyTextBoxBackground
                    : m_currentColors.ComboBoxBackground;
                using (var backgroundBrush = new SolidBrush(background))
                    e.Graphics.FillRectangle(backgroundBrush, e.Bounds);
                return;
            }

            ApplyShortcutComboBox applyShortcutComboBox = comboBox as ApplyShortcutComboBox;
            bool isReadOnly = applyShortcutComboBox != null && applyShortcutComboBox.IsReadOnly;
            // True when the list is closed or when the edit portion is being drawn; in those cases
            // the Selected state must not show as hover.
            bool selectedInDroppedList = !comboBox.DroppedDown
                                         || (e.State & DrawItemState.ComboBoxEdit) == DrawItemState.ComboBoxEdit;
            bool hovered = !isReadOnly
                            && !selectedInDroppedList
                            && (e.State & DrawItemState.Selected) == DrawItemState.Selected;

#pragma warning disable WFO1000
            var backColor = isReadOnly ? m_currentColors.ReadOnlyTextBoxBackground
                                       : hovered ? m_currentColors.ButtonHoverBackground : m_currentColors.ComboBoxBackground;
            var foreColor = isReadOnly ? GetReadOnlyEditorTextColor(m_currentColors)
                                       : hovered ? m_currentColors.ButtonForeground : m_currentColors.ComboBoxForeground;
#pragma warning restore WFO1000
            using (var backgroundBrush = new SolidBrush(backColor))
                e.Graphics.FillRectangle(backgroundBrush, e.Bounds);

            // Text is inset 4 pixels on each side and cut with an ellipsis on a single line.
            Rectangle textBounds = Rectangle.Inflate(e.Bounds, -4, 0);
            string itemText = GetComboItemDisplayText(comboBox.Items[e.Index]);
            ComboListItem comboItem = comboBox.Items[e.Index] as ComboListItem;
            // Category entries are drawn in a bold font made for this call; plain entries reuse
            // the combo's font.
            Font itemFont = comboItem != null && comboItem.IsCategory
                ? new Font(comboBox.Font, FontStyle.Bold)
                : comboBox.Font;
            TextRenderer.DrawText(
                e.Graphics,
                itemText,
                itemFont,
                textBounds,
                foreColor,
                TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine);
            // Only the font made here is disposed; the combo's own font is left alone.
            if (!ReferenceEquals(itemFont, comboBox.Font))
                itemFont.Dispose();
        }

        /// <summary>
        /// ComboListItem shows its DisplayText and other items their ToString; null maps to an
        /// empty string.
        /// </summary>
        private static string GetComboItemDisplayText(object item)
        {
            return item is ComboListItem comboItem ? comboItem.DisplayText ?? string.Empty : item?.ToString() ?? string.Empty;
        }

        /// <summary>
        /// Sets a combo to a value in a fixed order of cases: an exact match selects that entry, an
        /// empty value clears the selection, an unknown value on an ApplyShortcutComboBox is shown
        /// with not-in-list styling and leaves the list unchanged, and an unknown value on another
        /// combo is inserted as a new first item. Example: items "A","B" and value "C" on a plain
        /// combo become "C","A","B" with index 0; a later call with "C" then finds it exactly, so
        /// nothing is inserted twice.
        /// </summary>
        private void SetComboText(ComboBox comboBox, string value, bool markNotInListAsInvalid = true)
        {
            ApplyShortcutComboBox applyShortcutComboBox = comboBox as ApplyShortcutComboBox;
            applyShortcutComboBox?.BeginProgrammaticUpdate();
            try
            {
                string normalized = value ?? string.Empty;
                int exactIndex = FindComboValueIndex(comboBox, normalized);
                if (exactIndex >= 0)
                {
                    if (comboBox.SelectedIndex != exactIndex)
                    {
                        comboBox.SelectedIndex = exactIndex;
                        // For editable combos the caret goes to the start with no selected text
                        // after the index changes.
                        if (comboBox.DropDownStyle == ComboBoxStyle.DropDown)
                        {
                            comboBox.SelectionStart = 0;
                            comboBox.SelectionLength = 0;
                        }
                    }
                    else if (comboBox.DropDownStyle == ComboBoxStyle.DropDown && comboBox.SelectionLength > 0)
                    {
                        comboBox.SelectionStart = 0;
                        comboBox.SelectionLength = 0;
                    }

                    UpdateComboDropDownWidth(comboBox);
                    return;
                }

                // Null or empty never adds an item; it only clears the selection.
                if (normalized.Length == 0)
                {
                    comboBox.SelectedIndex = -1;
                    UpdateComboDropDownWidth(comboBox);
                    return;
                }

                if (comboBox is ApplyShortcutComboBox)
                {
                    // The list stays unchanged; an editable combo shows the value as its text, and
                    // the styling call gets markNotInListAsInvalid.
                    comboBox.SelectedIndex = -1;
                    if (comboBox.DropDownStyle == ComboBoxStyle.DropDown)
                    {
                        comboBox.Text = normalized;
                        comboBox.SelectionStart = 0;
                        comboBox.SelectionLength = 0;
                    }

                    ApplyNotInListStylingCombo(comboBox, normalized, markNotInListAsInvalid);
                    UpdateComboDropDownWidth(comboBox);
                    return;
                }

                // The inserted item uses the value as both display text and value and is not a
                // category.
                var extraItem = new ComboListItem(normalized, normalized, false, null);
                comboBox.Items.Insert(0, extraItem);
                comboBox.SelectedIndex = 0;
                if (comboBox.DropDownStyle == ComboBoxStyle.DropDown)
                {
                    comboBox.SelectionStart = 0;
                    comboBox.SelectionLength = 0;
                }

                UpdateComboDropDownWidth(comboBox);
            }
            finally
            {
                applyShortcutComboBox?.EndProgrammaticUpdate();
            }
        }

        /// <summary>
        /// Returns the first item whose value equals the given one by ordinal, case-sensitive
        /// comparison, or -1. Category entries never match. Plain items compare by ToString, with a
        /// null item treated as empty.
        /// </summary>
        private static int FindComboValueIndex(ComboBox comboBox, string value)
        {
            string normalized = value ?? string.Empty;
            for (int i = 0; i < comboBox.Items.Count; i++)
            {
                if (comboBox.Items[i] is ComboListItem item)
                {
                    if (!item.IsCategory && string.Equals(item.Value, normalized, StringComparison.Ordinal))
                        return i;
                }
                else if (string.Equals(comboBox.Items[i]?.ToString() ?? string.Empty, normalized, StringComparison.Ordinal))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Reads the current value in order: the selected ComboListItem's Value, with categories
        /// giving empty; then a non-empty not-in-list display text; then the combo's Text. A
        /// selected plain string item falls through to Text.
        /// </summary>
        private static string GetComboSelectedValue(ComboBox comboBox)
        {
            if (comboBox.SelectedItem is ComboListItem item)
                return item.IsCategory ? string.Empty : item.Value ?? string.Empty;

            if (comboBox is ApplyShortcutComboBox customCombo && !string.IsNullOrEmpty(customCombo.NotInListDisplayText))
                return customCombo.NotInListDisplayText;

            return comboBox.Text ?? string.Empty;
        }

        /// <summary>
        /// Returns the value of the first non-category entry, or the first plain item's text; an
        /// empty list or one with only categories gives an empty string.
        /// </summary>
        private static string GetFirstLeafComboValue(ComboBox comboBox)
        {
            foreach (object item in comboBox.Items)
            {
                if (item is ComboListItem comboItem && !comboItem.IsCategory)
                    return comboItem.Value ?? string.Empty;

                if (!(item is ComboListItem))
                    return item?.ToString() ?? string.Empty;
            }

            return string.Empty;
        }

        /// <summary>
        /// Replaces the items only if count, DisplayText, Value or IsCategory differ at some
        /// position. An existing plain, non-ComboListItem entry always counts as different. When
        /// the lists match, the current items, selection and text stay and only the drop-down width
        /// is refreshed.
        /// </summary>
        private void ResetComboItems(ComboBox comboBox, IReadOnlyList<ComboListItem> items)
        {
            if (comboBox.Items.Count == items.Count)
            {
                bool same = true;
                for (int i = 0; i < items.Count; i++)
                {
                    if (!(comboBox.Items[i] is ComboListItem current)
                        || current.DisplayText != items[i].DisplayText
                        || current.Value != items[i].Value
                        || current.IsCategory != items[i].IsCategory)
                    {
                        same = false;
                        break;
                    }
                }

                if (same)
                {
                    UpdateComboDropDownWidth(comboBox);
                    return;
                }
            }

            // Clearing drops the current selection; the refill runs inside BeginUpdate and
            // EndUpdate so the list is not redrawn item by item.
            comboBox.BeginUpdate();
            comboBox.Items.Clear();
            foreach (ComboListItem item in items)
                comboBox.Items.Add(item);
            comboBox.EndUpdate();
            UpdateComboDropDownWidth(comboBox);
        }

        /// <summary>
        /// Posts the refresh through BeginInvoke, so it runs after the current message is handled;
        /// the handle is checked both when posting and when running, because the control may lose
        /// its handle in between.
        /// </summary>
        private void DeferComboInvalidation()
        {
            if (!IsHandleCreated)
                return;

            BeginInvoke(new Action(() =>
            {
                if (!IsHandleCreated)
                    return;

                if (m_testListComboBox != null)
                    RefreshComboVisualState(m_testListComboBox);
                if (m_testComboComboBox != null)
                    RefreshComboVisualState(m_testComboComboBox);
                foreach (ConfiguredPropertyRow row in m_configuredPropertyRows)
                {
                    // Rows with a tree drop-down are only invalidated; material combos are not
                    // touched here.
                    if (row.TreeDropDown != null)
                        row.TreeDropDown.Invalidate();
                    else if (row.ComboBox != null)
                        RefreshComboVisualState(row.ComboBox);
                }
            }));
        }

        /// <summary>
        /// Refreshes synchronously, unlike DeferComboInvalidation, and also covers each row's
        /// material library and material combos; a row's ComboBox is refreshed even when the row
        /// has a tree drop-down.
        /// </summary>
        private void SuppressAllComboHighlightsBeforeRedraw()
        {
            if (m_testListComboBox != null)
                RefreshComboVisualState(m_testListComboBox);
            if (m_testComboComboBox != null)
                RefreshComboVisualState(m_testComboComboBox);
            foreach (ConfiguredPropertyRow row in m_configuredPropertyRows)
            {
                if (row.ComboBox != null)
                    RefreshComboVisualState(row.ComboBox);
                if (row.MaterialLibraryComboBox != null)
                    RefreshComboVisualState(row.MaterialLibraryComboBox);
                if (row.MaterialComboBox != null)
                    RefreshComboVisualState(row.MaterialComboBox);
            }
        }

        /// <summary>
        /// Calls made before the combo has a handle do nothing.
        /// </summary>
        private static void RefreshComboVisualState(ComboBox comboBox)
        {
            if (!comboBox.IsHandleCreated)
                return;

            if (comboBox is ApplyShortcutComboBox applyShortcutComboBox)
                applyShortcutComboBox.RefreshVisualState();
            else
                comboBox.Invalidate();
        }

        /// <summary>
        /// Compares existing items to the new strings by ordinal; an existing non-string item reads
        /// as null, so it matches only a null entry. Equal lists keep their items and selection.
        /// </summary>
        private void ResetComboItems(ComboBox comboBox, string[] items)
        {
            if (comboBox.Items.Count == items.Length)
            {
                bool same = true;
                for (int i = 0; i < items.Length; i++)
                {
                    if (!string.Equals(comboBox.Items[i] as string, items[i], StringComparison.Ordinal))
                    {
                        same = false;
                        break;
                    }
                }

                if (same)
                {
                    UpdateComboDropDownWidth(comboBox);
                    return;
                }
            }

            comboBox.BeginUpdate();
            comboBox.Items.Clear();
            comboBox.Items.AddRange(items);
            comboBox.EndUpdate();
            UpdateComboDropDownWidth(comboBox);
        }

        /// <summary>
        /// Same rules as the string array overload, but adds the items one by one from the
        /// read-only list.
        /// </summary>
        private void ResetComboItems(ComboBox comboBox, IReadOnlyList<string> items)
        {
            if (comboBox.Items.Count == items.Count)
            {
                bool same = true;
                for (int i = 0; i < items.Count; i++)
                {
                    if (!string.Equals(comboBox.Items[i] as string, items[i], StringComparison.Ordinal))
                    {
                        same = false;
                        break;
                    }
                }

                if (same)
                {
                    UpdateComboDropDownWidth(comboBox);
                    return;
                }
            }

            comboBox.BeginUpdate();
            comboBox.Items.Clear();
            foreach (string item in items)
                comboBox.Items.Add(item);
            comboBox.EndUpdate();
            UpdateComboDropDownWidth(comboBox);
        }

        /// <summary>
        /// FindStringExact matches without regard to case, so "steel" is not added when "Steel" is
        /// present; blank or whitespace values are never added, and new values go to the end of the
        /// list.
        /// </summary>
        private void EnsureComboContainsValue(ComboBox comboBox, string value)
        {
            if (!string.IsNullOrWhiteSpace(value) && comboBox.FindStringExact(value) < 0)
                comboBox.Items.Add(value);

            UpdateComboDropDownWidth(comboBox);
        }

        /// <summary>
        /// Builds the plain option strings. A property that is list-only, has no linked list,
        /// allows blank and has no explicit empty entry gets an empty option first. Example: values
        /// "A","B" become "","A","B". Null ListValues give an empty array, and every result is a
        /// new array apart from ListValues.
        /// </summary>
        private static string[] GetListOptions(PropertyPanelPropertyValue property)
        {
            if (property.ListValues == null)
                return Array.Empty<string>();

            IReadOnlyList<string> listValues = property.ListValues;
            bool hasExplicitBlankValue = false;
            for (int i = 0; i < listValues.Count; i++)
            {
                // Only an exactly empty string counts as an explicit blank; a whitespace entry
                // does not stop the extra blank option.
                if (listValues[i] == string.Empty)
                {
                    hasExplicitBlankValue = true;
                    break;
                }
            }

            if (property.ListOnly && !property.HasLinkedList && !hasExplicitBlankValue && property.AllowBlank)
            {
                var options = new string[listValues.Count + 1];
                options[0] = string.Empty;
                for (int i = 0; i < listValues.Count; i++)
                    options[i + 1] = listValues[i];
                return options;
            }

            var leafs = new string[listValues.Count];
            for (int i = 0; i < listValues.Count; i++)
                leafs[i] = listValues[i];
            return leafs;
        }

        /// <summary>
        /// Any category in ListItems switches to the categorized builder; otherwise each plain
        /// option becomes a non-category item whose display text and value are equal, and
        /// expandedCategoryIds is not used.
        /// </summary>
        private static IReadOnlyList<ComboListItem> GetComboListItems(
            PropertyPanelPropertyValue property,
            ISet<int> expandedCategoryIds = null)
        {
            if (HasCategoryItems(property.ListItems))
                return GetCategorizedComboListItems(property, expandedCategoryIds);

            string[] options = GetListOptions(property);
            var items = new List<ComboListItem>(options.Length);
            foreach (string option in options)
                items.Add(new ComboListItem(option, option, false, null));

            return items;
        }

        /// <summary>
        /// Flattens a category tree into visible combo items. The blank entry follows the same rule
        /// as GetListOptions but checks leaves through HasEmptyLeafValue. Items that
        /// IsListItemVisible rejects for the expanded set are skipped. Each item is indented by two
        /// spaces per level, and categories get an expand or collapse prefix. The Value keeps the
        /// raw text without indent or prefix, so value lookups are unaffected.
        /// </summary>
        private static IReadOnlyList<ComboListItem> GetCategorizedComboListItems(
            PropertyPanelPropertyValue property,
            ISet<int> expandedCategoryIds)
        {
            var items = new List<ComboListItem>();
            if (property.ListOnly
                && !property.HasLinkedList
                && !HasEmptyLeafValue(property.ListItems)
                && property.AllowBlank)
            {
                items.Add(new ComboListItem(string.Empty, string.Empty, false, null));
            }

            foreach (PropertyPanelListItemDefinition item in property.ListItems)
            {
                if (!IsListItemVisible(item, property.ListItems, expandedCategoryIds))
                    continue;

                int level = GetListItemLevel(item, property.ListItems);
                string indent = new string(' ', level * 2);
                string text = item.Value ?? string.Empty;
                // A null expanded set marks every category collapsed.
                bool expanded = expandedCategoryIds != null && expandedCategoryIds.Contains(item.Id);
                string displayText = item.IsCategory
                    ? indent + (expanded ? ExpandedCategoryListItemPrefix : CategoryListItemPrefix) + text
                    : indent + text;
                // Example: an expanded category with id 7, value "Metals" and level 1 shows as two
                // spaces, the expanded prefix and "Metals", carrying value "Metals" and category
                // id 7; leaves carry no category id.
                items.Add(new ComboListItem(displayText, text, item.IsCategory, item.IsCategory ? item.Id : default(int?)));
            }

            return items;
        }
    }
}
