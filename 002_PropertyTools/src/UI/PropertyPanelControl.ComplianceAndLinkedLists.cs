/*
 * Keeps a panel of configured property rows in step with the user's edits and the apply rules.
 * Apply goes through TryApplyWithComplianceCheck, which asks HasNonCompliantProperties, may let
 * TryConfirmRelaxOverride bypass the check, and otherwise runs a two-stage flow: the first click
 * paints red accents on rows via the accent helper, the second shows a message built from the same
 * mandatory and not-in-list tests. BuildCurrentDefinedPropertyValues reads every editor back into
 * property records; change detection compares these with the loaded values, and the linked-list
 * refresh uses them to rebuild dependent choice lists. The rest lays out the toolbar, the Apply
 * button, group rows and the label-column resize handle, and reads material names per library from
 * Inventor.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using AssetLibraries = Inventor.AssetLibraries;
using AssetLibrary = Inventor.AssetLibrary;
using AssetsEnumerator = Inventor.AssetsEnumerator;
using PropertyTools.Utilities;

namespace PropertyTools.UI
{
    internal sealed partial class PropertyPanelControl : UserControl
    {
        // ── Mandatory-accent helpers ──────────────────────────────────────────────

        /// <summary>Applies or clears the red Bold highlight on a configured property row.</summary>
        private void ApplyMandatoryAccentToRow(ConfiguredPropertyRow row, bool active)
        {
            // The flag is stored first; the colours below depend on it together with
            // MandatoryAccentPending.
            row.MandatoryAccentActive = active;

            // A row that was fixed but not yet applied keeps red text when the accent goes off, in
            // Regular weight on the normal background; e.g. active=false and pending=true gives
            // red Regular text, while active=false and pending=false restores the theme fully.
            bool retainPending = !active && row.MandatoryAccentPending;

            Color accentColor = GetAttentionForegroundColor();
            Color accentBackColor = GetAttentionBackgroundColor();
            // Bold is used only while active, so a pending-only row is red but not bold.
            FontStyle accentStyle = active ? FontStyle.Bold : FontStyle.Regular;

            if (row.TextBox != null)
            {
                if (active || retainPending)
                {
                    row.TextBox.ForeColor = accentColor;
                    row.TextBox.Font = UiFontCache.Get("Segoe UI", PropertyValueFontSize, accentStyle);
                    // Active rows take the attention background; pending-only rows fall back to
                    // the normal background, which for a read-only box is the read-only shade.
                    row.TextBox.BackColor = active
                        ? accentBackColor
                        : (row.TextBox.ReadOnly ? m_currentColors.ReadOnlyTextBoxBackground : m_currentColors.TextBoxBackground);
                }
                else
                {
                    // Clearing restores the theme colours, choosing the read-only pair when the
                    // box cannot be edited so read-only boxes keep their distinct look.
                    row.TextBox.BackColor = row.TextBox.ReadOnly ? m_currentColors.ReadOnlyTextBoxBackground : m_currentColors.TextBoxBackground;
                    row.TextBox.ForeColor = row.TextBox.ReadOnly ? GetReadOnlyEditorTextColor(m_currentColors) : m_currentColors.TextBoxForeground;
                    row.TextBox.Font = UiFontCache.Get("Segoe UI", PropertyValueFontSize, FontStyle.Regular);
                }
            }

            // Combo boxes have no read-only variant in this method, so their cleared state uses
            // the ordinary text-box colours.
            if (row.ComboBox != null)
            {
                if (active || retainPending)
                {
                    row.ComboBox.ForeColor = accentColor;
                    row.ComboBox.Font = UiFontCache.Get("Segoe UI", PropertyValueFontSize, accentStyle);
                    row.ComboBox.BackColor = active ? accentBackColor : m_currentColors.TextBoxBackground;
                }
                else
                {
                    row.ComboBox.BackColor = m_currentColors.TextBoxBackground;
                    row.ComboBox.ForeColor = m_currentColors.TextBoxForeground;
                    row.ComboBox.Font = UiFontCache.Get("Segoe UI", PropertyValueFontSize, FontStyle.Regular);
                }
            }

            // Material rows carry two combos, library and material, and both get the same
            // treatment so the whole row is marked.
            if (row.MaterialLibraryComboBox != null)
            {
                if (active || retainPending)
                {
                    row.MaterialLibraryComboBox.ForeColor = accentColor;
                    row.MaterialLibraryComboBox.Font = UiFontCache.Get("Segoe UI", PropertyValueFontSize, accentStyle);
                    row.MaterialLibraryComboBox.BackColor = active ? accentBackColor : m_currentColors.TextBoxBackground;
                }
                else
                {
                    row.MaterialLibraryComboBox.BackColor = m_currentColors.TextBoxBackground;
                    row.MaterialLibraryComboBox.ForeColor = m_currentColors.TextBoxForeground;
                    row.MaterialLibraryComboBox.Font = UiFontCache.Get("Segoe UI", PropertyValueFontSize, FontStyle.Regular);
                }
            }

            if (row.MaterialComboBox != null)
            {
                if (active || retainPending)
                {
                    row.MaterialComboBox.ForeColor = accentColor;
                    row.MaterialComboBox.Font = UiFontCache.Get("Segoe UI", PropertyValueFontSize, accentStyle);
                    row.MaterialComboBox.BackColor = active ? accentBackColor : m_currentColors.TextBoxBackground;
                }
                else
                {
                    row.MaterialComboBox.BackColor = m_currentColors.TextBoxBackground;
                    row.MaterialComboBox.ForeColor = m_currentColors.TextBoxForeground;
                    row.MaterialComboBox.Font = UiFontCache.Get("Segoe UI", PropertyValueFontSize, FontStyle.Regular);
                }
            }
        }

        /// <summary>
        /// Builds the Stage 2 warning text, testing each row as
        /// BuildNonCompliantPropertyDescriptions does; rows are visited in order, failing rows get
        /// a bullet with their reason, and rows that now pass but still carry
        /// MandatoryAccentPending get a bullet under a second heading.
        /// </summary>
        private string BuildComplianceBlockedMessage()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.AppendLine("Apply blocked — the following fields are non-compliant:");
            sb.AppendLine();
            int shownCount = 0;
            int pendingCount = 0;
            foreach (ConfiguredPropertyRow row in m_configuredPropertyRows)
            {
                // Yes/No rows are excluded from the empty-mandatory test.
                bool isMandatoryEmpty =
                    row.Property?.IsMandatory == true &&
                    row.Property.Type != PropertyPanelPropertyType.YesNo &&
                    IsEditorEmptyForRow(row);
                bool isInvalidListValue = IsValueNotInList(row);

                if (isMandatoryEmpty || isInvalidListValue)
                {
                    shownCount++;
                    sb.Append("  • \"");
                    // The label falls back to Name only when DisplayName is null; an empty
                    // DisplayName is still used as is.
                    sb.Append(row.Property.DisplayName ?? row.Property.Name);
                    sb.Append("\" — ");
                    // A row failing both tests produces one combined line, not two entries.
                    if (isMandatoryEmpty && isInvalidListValue)
                        sb.AppendLine("mandatory and value is not in list");
                    else if (isMandatoryEmpty)
                        sb.AppendLine("mandatory field is empty");
                    else
                        sb.AppendLine("value is not in the allowed list");
                }
                else if (row.MandatoryAccentPending)
                {
                    // Field was fixed — red accent shows where it is, but Apply is now allowed
                    pendingCount++;
                    // The heading is written once, just before the first pending row, and only if
                    // such a row exists; e.g. two pending rows give one heading and two bullets.
                    if (pendingCount == 1)
                    {
                        sb.AppendLine();
                        sb.AppendLine("Fixed but not yet applied (shown with red text):");
                    }
                    sb.Append("  • \"");
                    sb.Append(row.Property.DisplayName ?? row.Property.Name);
                    sb.AppendLine("\"");
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Applies the same two tests as the message builder but returns one plain string per
        /// failing row, without bullets and without pending rows; TryConfirmRelaxOverride uses its
        /// count and passes it to the dialog.
        /// </summary>
        private IReadOnlyList<string> BuildNonCompliantPropertyDescriptions() {
            var list = new List<string>();
            foreach (ConfiguredPropertyRow row in m_configuredPropertyRows) {
                bool isMandatoryEmpty =
                    row.Property?.IsMandatory == true &&
                    row.Property.Type != PropertyPanelPropertyType.YesNo &&
                    IsEditorEmptyForRow(row);
                bool isInvalidListValue = IsValueNotInList(row);
                if (isMandatoryEmpty || isInvalidListValue) {
                    string name = row.Property.DisplayName ?? row.Property.Name;
                    if (isMandatoryEmpty && isInvalidListValue)
                        list.Add("\"" + name + "\" — mandatory and value is not in list");
                    else if (isMandatoryEmpty)
                        list.Add("\"" + name + "\" — mandatory field is empty");
                    else
                        list.Add("\"" + name + "\" — value is not in the allowed list");
                }
            }
            return list;
        }

        /// <summary>
        /// Decides whether non-compliant fields may be bypassed under the configured
        /// relax mode, asking the user when the mode calls for it. Returns true
        /// if the caller should proceed despite non-compliant fields.
        /// </summary>
        private bool TryConfirmRelaxOverride(out string scopeLabel) {
            // A non-null multi-select file list picks both the scope wording and which of the two
            // relax settings applies.
            bool isMulti = m_multiSelectFileNames != null;
            scopeLabel = isMulti ? "multiple components" : "the component";
            MandatoryRelaxMode mode = isMulti ? m_relaxMandatoryOnMultiSelect : m_relaxMandatoryOnSingleComponent;

            // AlwaysEnforced refuses before building any list, so the caller falls through to the
            // two-stage accent flow.
            if (mode == MandatoryRelaxMode.AlwaysEnforced)
                return false;

            // With nothing listed there is nothing to bypass, so no dialog is shown and false is
            // returned.
            var nonCompliant = BuildNonCompliantPropertyDescriptions();
            if (nonCompliant.Count == 0)
                return false;

            // AlwaysRelaxed bypasses without asking; any other mode reaches the dialog, whose
            // answer is returned directly.
            if (mode == MandatoryRelaxMode.AlwaysRelaxed)
                return true;

            // Toggle mode — show dialog
            return MandatoryRelaxDialog.TryShow(FindForm(), nonCompliant, scopeLabel, "Apply", "edited values");
        }

        /// <summary>
        /// Two-stage Apply validation.
        /// Stage 1 (first click, no accent shown): highlights non-compliant fields in red and stops.
        /// Stage 2 (second click while the accent is shown): shows a message describing what is still wrong and stops.
        /// A configured relax mode may let the apply proceed instead.
        /// </summary>
        private bool TryApplyWithComplianceCheck() {
            // A relax approval returns true without consulting m_canApply; only the compliant path
            // below checks it.
            if (HasNonCompliantProperties()) {
                string scopeLabel;
                if (TryConfirmRelaxOverride(out scopeLabel)) {
                    PropertyToolsLog.Write("PropertyPanelControl", "Relax override applied — applying edited values.");
                    // Accents are cleared before reporting success so no red rows remain for
                    // values the user chose to apply anyway.
                    ClearMandatoryAccents();
                    UpdateApplyButtonAppearance();
                    return true;
                }

                if (!m_mandatoryAccentActive) {
                    // First click — show red accent only, do not show any dialog
                    PropertyToolsLog.Write("PropertyPanelControl", "Stage 1: showing compliance accent");
                    ShowMandatoryValidationAccent();
                } else {
                    // Second click while accent is still showing — explain the problem
                    PropertyToolsLog.Write("PropertyPanelControl", "Stage 2: showing compliance dialog");
                    // The message is rebuilt on every click, so it reflects edits made since the
                    // accent appeared, including rows that are now only pending.
                    System.Windows.Forms.MessageBox.Show(
                        BuildComplianceBlockedMessage(),
                        "Flow",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                }
                return false;
            }

            // Compliance alone is not enough; m_canApply must also hold for the apply to go ahead.
            if (!m_canApply)
                return false;

            // Resetting the flag on success makes the next failing Apply start again at Stage 1.
            m_mandatoryAccentActive = false;
            UpdateApplyButtonAppearance();
            return true;
        }

        private void ToolPanel_Resize(object sender, EventArgs e)
        {
            UpdateToolPanelLayout();
        }

        private void BottomPanel_Resize(object sender, EventArgs e)
        {
            UpdateButtonPositions();
        }

        /// <summary>
        /// Places toolbar children in two bands: the file label on the title row at y=6, and the
        /// update button, scope control and menu button on the action row at y=34.
        /// </summary>
        private void UpdateToolPanelLayout() {
            if (m_toolPanel == null)
                return;

            const int titleY = 6;
            const int actionY = 34;
            const int edgeMargin = 2;
            // Usable width is the client width minus 8, never below 8; e.g. a 300 px panel gives
            // 292, so the menu button's right edge lands at x=292.
            int clientWidth = Math.Max(8, m_toolPanel.ClientSize.Width - 8);

            if (m_updateButton != null)
                m_updateButton.Location = new Point(edgeMargin, actionY);

            if (m_menuButton != null)
                m_menuButton.Location = new Point(Math.Max(edgeMargin, clientWidth - m_menuButton.Width), actionY);

            if (m_targetFileLabel != null) {
                m_targetFileLabel.Location = new Point(8, titleY);
                // The label spans the panel less 8 px on each side but is never narrower than 120
                // px, even on a narrower panel.
                m_targetFileLabel.Width = Math.Max(120, m_toolPanel.ClientSize.Width - 16);
            }

            // The single scope toggle takes precedence; the pair of radio buttons is placed only
            // when the toggle is absent or hidden.
            if (m_scopeToggle != null && m_scopeToggle.Visible) {
                int scopeWidth = m_scopeToggle.PreferredSize.Width;
                int gap = 10;
                int center = Math.Max(8, (m_toolPanel.ClientSize.Width - scopeWidth) / 2);
                int leftLimit = m_updateButton != null ? m_updateButton.Right + gap : 8;
                int rightLimit = m_menuButton != null ? m_menuButton.Left - gap : clientWidth;
                // Prefers centring, clamped between the update button's right edge plus the gap
                // and the menu button's left edge minus the gap, with the left limit winning when
                // space is short; e.g. panel 300, toggle 100, update button ending at 80, gap 10,
                // menu at 260 gives center 100, limits 90 and 150, result 100.
                int left = Math.Min(Math.Max(center, leftLimit), Math.Max(leftLimit, rightLimit - scopeWidth));
                // Centres the toggle vertically on the update button and then moves it 3 px lower;
                // a toggle taller than the button gets no negative offset.
                int verticalOffset = m_updateButton != null ? Math.Max(0, (m_updateButton.Height - m_scopeToggle.Height) / 2) : 0;
                m_scopeToggle.Location = new Point(left, actionY + verticalOffset + 3);
            } else if (m_selectedComponentRadioButton != null && m_activeDocumentRadioButton != null) {
                int selectedWidth = m_selectedComponentRadioButton.PreferredSize.Width;
                int activeWidth = m_activeDocumentRadioButton.PreferredSize.Width;
                int gap = 10;
                // The radio pair is treated as one block of both widths plus the gap,
                // active-document first, and is clamped the same way as the toggle.
                int totalScopeWidth = activeWidth + gap + selectedWidth;
                int center = Math.Max(8, (m_toolPanel.ClientSize.Width - totalScopeWidth) / 2);
                int leftLimit = m_updateButton != null ? m_updateButton.Right + gap : 8;
                int rightLimit = m_menuButton != null ? m_menuButton.Left - gap : clientWidth;
                int left = Math.Min(Math.Max(center, leftLimit), Math.Max(leftLimit, rightLimit - totalScopeWidth));
                m_activeDocumentRadioButton.Location = new Point(left, actionY + 6);
                m_selectedComponentRadioButton.Location = new Point(left + activeWidth + gap, actionY + 6);
            }
        }

        /// <summary>
        /// Stretches the Apply button across the bottom panel's padded area and centres it
        /// vertically.
        /// </summary>
        private void UpdateButtonPositions()
        {
            if (m_bottomPanel == null || m_applyButton == null)
            {
                return;
            }

            int availableWidth = Math.Max(0, m_bottomPanel.ClientSize.Width - m_bottomPanel.Padding.Horizontal);
            int availableHeight = Math.Max(0, m_bottomPanel.ClientSize.Height - m_bottomPanel.Padding.Vertical);

            // A collapsed panel gives the button zero size at the padding origin instead of
            // negative bounds.
            if (availableWidth <= 0 || availableHeight <= 0)
            {
                m_applyButton.SetBounds(m_bottomPanel.Padding.Left, m_bottomPanel.Padding.Top, 0, 0);
                return;
            }

            // Height is the preferred height but at least 24 and never more than the space
            // available; e.g. preferred 20 in a 40 px area gives 24, placed 8 px below the top
            // padding.
            int buttonHeight = Math.Min(
                Math.Max(24, m_applyButton.GetPreferredSize(new Size(availableWidth, availableHeight)).Height),
                availableHeight);
            int buttonTop = m_bottomPanel.Padding.Top + Math.Max(0, (availableHeight - buttonHeight) / 2);

            m_applyButton.SetBounds(m_bottomPanel.Padding.Left, buttonTop, availableWidth, buttonHeight);
        }

        /// <summary>
        /// Reads every row's editor back into a copy of its property record, so the result reflects
        /// unapplied edits.
        /// </summary>
        private IReadOnlyList<PropertyPanelPropertyValue> BuildCurrentDefinedPropertyValues()
        {
            if (m_configuredPropertyRows.Count == 0)
            {
                // Without rows the loaded values are returned unchanged, or an empty array when
                // DefinedProperties is null.
                return m_loadedValues.DefinedProperties ?? Array.Empty<PropertyPanelPropertyValue>();
            }

            List<PropertyPanelPropertyValue> values = new List<PropertyPanelPropertyValue>(m_configuredPropertyRows.Count);
            foreach (ConfiguredPropertyRow row in m_configuredPropertyRows)
            {
                // Starts from the stored values, so an editor kind not matched below keeps the
                // property's original text and expression.
                string textValue = row.Property.TextValue;
                string expressionText = row.Property.ExpressionText ?? string.Empty;
                if (row.TextBox != null)
                {
                    // In expression mode the box holds the expression, so only ExpressionText is
                    // replaced and the stored text value is kept.
                    if (row.IsExpressionEditMode)
                    {
                        expressionText = NormalizeExpressionTextForCommit(row.TextBox.Text);
                    }
                    else
                    {
                        textValue = row.TextBox.Text;
                    }
                }
                else if (row.TreeDropDown != null)
                {
                    textValue = row.TreeDropDown.SelectedValue;
                }
                else if (row.ComboBox != null)
                {
                    if (row.IsExpressionEditMode)
                    {
                        expressionText = NormalizeExpressionTextForCommit(row.ComboBox.Text);
                    }
                    else
                    {
                        textValue = GetComboSelectedValue(row.ComboBox);
                    }
                }
                else if (row.MaterialLibraryComboBox != null && row.MaterialComboBox != null)
                {
                    // Material rows join library and material with a bar, e.g. library A and
                    // material Steel give "A|Steel".
                    textValue = GetComboSelectedValue(row.MaterialLibraryComboBox) + "|" + GetComboSelectedValue(row.MaterialComboBox);
                }

                // Rows without a checkbox keep the loaded BoolValue.
                bool boolValue = row.CheckBox?.Checked ?? row.Property.BoolValue;

                // The with-expression produces a new record, so the row's own Property is left as
                // it was here; a null text becomes empty.
                values.Add(row.Property with { TextValue = textValue ?? string.Empty, BoolValue = boolValue, ExpressionText = expressionText });
            }

            return values;
        }

        /// <summary>
        /// Both checks resolve the name through SpecialPropertyCatalog and compare the catalogue
        /// entry's name ignoring case; a null or uncatalogued property gives false.
        /// </summary>
        private static bool IsBomStructureProperty(PropertyPanelPropertyValue property)
        {
            return property != null && SpecialPropertyCatalog.TryGet(property.Name, out SpecialPropertyDefinition definition) &&
                   string.Equals(definition.Name, "¤ BOM Structure", StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsMaterialSelectorProperty(PropertyPanelPropertyValue property)
        {
            return property != null && SpecialPropertyCatalog.TryGet(property.Name, out SpecialPropertyDefinition definition) &&
                   string.Equals(definition.Name, "¤ Material Selector", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Finds one Inventor asset library by display name, ignoring case, and returns its
        /// material display names with blanks dropped, sorted ignoring case.
        /// </summary>
        internal static IReadOnlyList<string> GetMaterialNamesForLibrary(string libraryName)
        {
            if (string.IsNullOrWhiteSpace(libraryName))
                return Array.Empty<string>();
            try
            {
                AssetLibraries libraries = AddInServer.InventorApp?.AssetLibraries;
                if (libraries == null)
                    return Array.Empty<string>();
                // Inventor collections are indexed from 1, hence both loops run from 1 to Count
                // inclusive.
                for (int i = 1; i <= libraries.Count; i++)
                {
                    AssetLibrary lib = libraries[i];
                    if (!string.Equals(lib?.DisplayName, libraryName, StringComparison.OrdinalIgnoreCase))
                        continue;
                    var names = new List<string>();
                    AssetsEnumerator assets = lib.MaterialAssets;
                    for (int j = 1; j <= assets.Count; j++)
                    {
                        string name = assets[j]?.DisplayName;
                        if (!string.IsNullOrWhiteSpace(name))
                            names.Add(name);
                    }
                    names.Sort(StringComparer.OrdinalIgnoreCase);
                    // Returns at the first matching library; a later library with the same name is
                    // never read.
                    return names;
                }
            }
            catch
            {
            }
            // Reached when no library matches or when any exception is thrown inside the try, so
            // callers get an empty list instead of an error.
            return Array.Empty<string>();
        }

        private bool HasUserEditedConfiguredProperty(PropertyPanelPropertyValue loadedValue, PropertyPanelPropertyValue currentValue)
        {
            // Yes/No values count only if the user touched that checkbox and the property did not
            // exist or now differs, so toggling an existing one back to its loaded value is not a
            // change.
            if (loadedValue.Type == PropertyPanelPropertyType.YesNo)
            {
                bool wasTouched = m_touchedDefinedYesNoPropertyIds.Contains(loadedValue.Id);
                return wasTouched && (!loadedValue.Exists || loadedValue.BoolValue != currentValue.BoolValue);
            }

            // For other types nothing counts until the panel has recorded some user edit.
            if (!m_hasUserEditedValues)
            {
                return false;
            }

            // With equal expressions the plain text decides; a different expression counts as a
            // change whatever the text, and null compares equal to empty.
            if (string.Equals(loadedValue.ExpressionText ?? string.Empty, currentValue.ExpressionText ?? string.Empty, StringComparison.Ordinal))
            {
                return !string.Equals(loadedValue.TextValue ?? string.Empty, currentValue.TextValue ?? string.Empty, StringComparison.Ordinal);
            }

            return true;
        }

        /// <summary>
        /// Pairs current and loaded values by Id; a loaded property missing from the current list
        /// is skipped, and the first edited one ends the search with true.
        /// </summary>
        private bool HasConfiguredPropertyChanges()
        {
            IReadOnlyList<PropertyPanelPropertyValue> currentValues = CurrentDefinedPropertyValues;
            Dictionary<int, PropertyPanelPropertyValue> byId = new Dictionary<int, PropertyPanelPropertyValue>(currentValues.Count);
            foreach (PropertyPanelPropertyValue value in currentValues)
            {
                // A duplicate Id keeps the last value seen.
                byId[value.Id] = value;
            }

            foreach (PropertyPanelPropertyValue loaded in m_loadedValues.DefinedProperties ?? Array.Empty<PropertyPanelPropertyValue>())
            {
                if (!byId.TryGetValue(loaded.Id, out PropertyPanelPropertyValue current))
                {
                    continue;
                }

                if (HasUserEditedConfiguredProperty(loaded, current))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Rebuilds the choice lists of rows whose lists depend on another property's current
        /// value; changedEditor names the combo being edited, which is not rebuilt.
        /// </summary>
        private void RefreshLinkedListRowsFromEditors(Control changedEditor)
        {
            // The flag set below and cleared in finally stops a nested call while a refresh is
            // running, and loading or an empty panel skips the work.
            if (m_isLoading || m_isRefreshingLinkedLists || m_configuredPropertyRows.Count == 0)
            {
                return;
            }

            m_isRefreshingLinkedLists = true;
            try
            {
                IReadOnlyList<PropertyPanelPropertyValue> currentValues = BuildCurrentDefinedPropertyValues();
                // Current values are indexed under both Name and DisplayName, ignoring case, so a
                // link may name its source either way; later entries overwrite earlier ones on a
                // clash.
                Dictionary<string, string> valueLookup = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (PropertyPanelPropertyValue value in currentValues)
                {
                    if (!string.IsNullOrWhiteSpace(value.Name))
                    {
                        valueLookup[value.Name] = value.TextValue ?? string.Empty;
                    }
                    if (!string.IsNullOrWhiteSpace(value.DisplayName))
                    {
                        valueLookup[value.DisplayName] = value.TextValue ?? string.Empty;
                    }
                }

                bool changed = false;
                // Rows are walked in order and the lookup is updated whenever a row's value is
                // reset, so a later row sees the new value of an earlier source in the same pass,
                // but an earlier row does not.
                for (int i = 0; i < m_configuredPropertyRows.Count; i++)
                {
                    ConfiguredPropertyRow row = m_configuredPropertyRows[i];
                    // Rows without a linked list and rows in expression mode are skipped.
                    if (!row.Property.HasLinkedList || row.IsExpressionEditMode)
                    {
                        continue;
                    }

                    string sourcePropertyName = ResolveLinkedSourcePropertyName(currentValues, row.Property);
                    if (string.IsNullOrWhiteSpace(sourcePropertyName))
                    {
                        continue;
                    }

                    valueLookup.TryGetValue(sourcePropertyName, out string sourceValue);
                    // A source with no current value is treated as empty text, which matches only
                    // a mapping whose value is empty.
                    sourceValue ??= string.Empty;
                    IReadOnlyList<PropertyPanelListItemDefinition> previousItems = row.Property.ListItems;
                    if (row.TreeDropDown != null)
                    {
                        IReadOnlyList<PropertyPanelListItemDefinition> nextTreeItems = ResolveLinkedListItems(row.Property, sourceValue, out bool nextTreeOnly);
                        // Item lists are compared by Id in order, so the same items in a new order
                        // count as changed.
                        bool itemsChanged = !AreSameItemsList(previousItems, nextTreeItems);
                        IReadOnlyList<string> nextTreeLeafValues = GetLeafValues(nextTreeItems);
                        PropertyPanelPropertyValue nextTreeProp = row.Property with { ListOnly = nextTreeOnly, ListValues = nextTreeLeafValues, ListItems = nextTreeItems };
                        row.Property = nextTreeProp;
                        row.TreeDropDown.Tag = nextTreeProp;
                        row.TreeDropDown.SetItems(nextTreeItems, nextTreeProp.ListOnly);
                        // A tree row is reset to the first leaf only when its items changed, the
                        // new list is list-only and it has leaves; otherwise the old selection
                        // stays.
                        if (itemsChanged && nextTreeOnly && nextTreeLeafValues.Count > 0)
                        {
                            row.TreeDropDown.SelectedValue = nextTreeLeafValues[0];
                            UpdateValueLookup(valueLookup, nextTreeProp, nextTreeLeafValues[0]);
                        }
                        // Tree rows are marked changed even when their items are the same.
                        changed = true;
                    }
                    else if (row.ComboBox != null)
                    {
                        IReadOnlyList<PropertyPanelListItemDefinition> nextItems = ResolveLinkedListItems(row.Property, sourceValue, out bool nextListOnly);
                        bool itemsChanged = !AreSameItemsList(previousItems, nextItems);
                        IReadOnlyList<string> nextLeafValues = GetLeafValues(nextItems);
                        // A new list drops the current text; an unchanged list keeps what is
                        // shown.
                        string selectedValue = itemsChanged ? string.Empty : (row.ComboBox.Text ?? string.Empty);
                        PropertyPanelPropertyValue nextProperty = row.Property with { ListOnly = nextListOnly, ListValues = nextLeafValues, ListItems = nextItems };
                        row.Property = nextProperty;
                        row.ComboBox.Tag = nextProperty;
                        if (row.ComboBox != null)
                        {
                            row.ComboBox.HasCategoryItems = HasCategoryItems(nextItems);
                        }

                        var expandedCategoryIds = row.ComboBox?.ExpandedCategoryIds;
                        // The combo being edited keeps its items and text, though its Property and
                        // Tag were already updated above.
                        if (!ReferenceEquals(row.ComboBox, changedEditor))
                        {
                            if (row.ComboBox.DroppedDown)
                            {
                                // Let the dropdown close before replacing the item collection.
                                BeginInvoke(new Action(() => RefreshLinkedListRowsFromEditors(null)));
                            }
                            else
                            {
                                ResetComboItems(row.ComboBox, GetComboListItems(nextProperty, expandedCategoryIds));
                                row.ComboBox.DropDownStyle = nextProperty.ListOnly ? ComboBoxStyle.DropDownList : ComboBoxStyle.DropDown;
                                // For a list-only combo with items, a changed list or empty
                                // selection picks the first leaf, and the lookup is updated so
                                // dependent rows further down follow it.
                                if (nextProperty.ListOnly && row.ComboBox.Items.Count > 0)
                                {
                                    if (itemsChanged || string.IsNullOrEmpty(selectedValue))
                                    {
                                        selectedValue = GetFirstLeafComboValue(row.ComboBox);
                                        UpdateValueLookup(valueLookup, nextProperty, selectedValue);
                                    }
                                }
                                SetComboText(row.ComboBox, selectedValue, true);
                                changed = true;
                            }
                        }
                    }
                }

                if (changed)
                {
                    // Apply state is recomputed once after the pass rather than per row.
                    UpdateApplyState();
                }
            }
            finally
            {
                // Cleared in finally so an exception during a refresh does not block later
                // refreshes.
                m_isRefreshingLinkedLists = false;
            }
        }

        /// <summary>
        /// Returns the values of the list named by the first mapping whose value equals the source
        /// value, ignoring case; no mappings or no match give an empty list.
        /// </summary>
        private static IReadOnlyList<string> ResolveLinkedListValues(PropertyPanelPropertyValue property, string sourceValue)
        {
            if (property.LinkedListMappings == null)
                return Array.Empty<string>();
            foreach (PropertyPanelLinkedListMapping mapping in property.LinkedListMappings)
            {
                if (string.Equals(mapping.Value ?? string.Empty, sourceValue ?? string.Empty, StringComparison.OrdinalIgnoreCase))
                    return property.ListValuesById(mapping.ListId);
            }
            return Array.Empty<string>();
        }

        /// <summary>
        /// Matches mappings the same way but returns the full items, categories included, and
        /// reports whether that list is list-only; listOnly stays false when nothing matches.
        /// </summary>
        private static IReadOnlyList<PropertyPanelListItemDefinition> ResolveLinkedListItems(PropertyPanelPropertyValue property, string sourceValue, out bool listOnly)
        {
            listOnly = false;
            if (property.LinkedListMappings == null)
                return Array.Empty<PropertyPanelListItemDefinition>();
            foreach (PropertyPanelLinkedListMapping mapping in property.LinkedListMappings)
            {
                if (string.Equals(mapping.Value ?? string.Empty, sourceValue ?? string.Empty, StringComparison.OrdinalIgnoreCase))
                {
                    listOnly = property.ListOnlyById(mapping.ListId);
                    return property.ListItemsById(mapping.ListId);
                }
            }
            return Array.Empty<PropertyPanelListItemDefinition>();
        }

        private static string ResolveLinkedSourcePropertyName(IReadOnlyList<PropertyPanelPropertyValue> currentValues, PropertyPanelPropertyValue property)
        {
            // An Id link is preferred and resolves to the Name of the current value with that Id;
            // an absent or unmatched Id falls back to LinkedListPropertyName, or empty.
            if (property.LinkedListPropertyId.HasValue)
            {
                foreach (PropertyPanelPropertyValue value in currentValues)
                {
                    if (value.Id == property.LinkedListPropertyId.Value && !string.IsNullOrWhiteSpace(value.Name))
                    {
                        return value.Name;
                    }
                }
            }

            return property.LinkedListPropertyName ?? string.Empty;
        }

        /// <summary>
        /// Leaf values are the non-category items in their order, with a null Value becoming empty
        /// text.
        /// </summary>
        private static IReadOnlyList<string> GetLeafValues(IReadOnlyList<PropertyPanelListItemDefinition> items)
        {
            if (items == null || items.Count == 0)
                return Array.Empty<string>();
            var result = new List<string>();
            foreach (PropertyPanelListItemDefinition item in items)
            {
                if (!item.IsCategory)
                    result.Add(item.Value ?? string.Empty);
            }
            return result;
        }

        /// <summary>
        /// Ordinal, order-sensitive comparison; two nulls are equal through the reference check,
        /// one null against a list is not.
        /// </summary>
        private static bool AreStringListsEqual(IReadOnlyList<string> left, IReadOnlyList<string> right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            if (left == null || right == null || left.Count != right.Count)
            {
                return false;
            }

            for (int i = 0; i < left.Count; i++)
            {
                if (!string.Equals(left[i], right[i], StringComparison.Ordinal))
                {
                    return false;
                }
            }

            return true;
        }

        private static bool AreSameItemsList(
            IReadOnlyList<PropertyPanelListItemDefinition> left,
            IReadOnlyList<PropertyPanelListItemDefinition> right)
        {
            if (ReferenceEquals(left, right))
                return true;
            if (left == null || right == null || left.Count != right.Count)
                return false;
            for (int i = 0; i < left.Count; i++)
            {
                // Only Ids are compared, so items with the same Ids but a changed label or value
                // count as the same list.
                if (left[i].Id != right[i].Id)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Keeps the lookup in step with a value this pass just chose, under both names as in the
        /// initial build.
        /// </summary>
        private static void UpdateValueLookup(Dictionary<string, string> valueLookup, PropertyPanelPropertyValue property, string newValue)
        {
            if (!string.IsNullOrWhiteSpace(property.Name))
            {
                valueLookup[property.Name] = newValue;
            }
            if (!string.IsNullOrWhiteSpace(property.DisplayName))
            {
                valueLookup[property.DisplayName] = newValue;
            }
        }

        /// <summary>
        /// When expanded the group's button moves into its first property label, when collapsed it
        /// returns to column 0 of the header row; the parent checks make repeated calls do nothing.
        /// </summary>
        private void ReparentGroupButton(Button button, Label firstPropertyLabel, int headerRowIndex, bool expanded)
        {
            if (expanded && firstPropertyLabel != null && button.Parent != firstPropertyLabel)
            {
                m_propertyTable.Controls.Remove(button);
                firstPropertyLabel.Controls.Add(button);
                button.BringToFront();
            }
            else if (!expanded && button.Parent != m_propertyTable)
            {
                button.Parent?.Controls.Remove(button);
                m_propertyTable.Controls.Add(button, 0, headerRowIndex);
            }
        }

        private void SetGroupHeaderState(int rowIndex, bool expanded)
        {
            // Expanding collapses the header row to 0 px, since its button now sits in the first
            // property label; collapsing shows it at 28 px.
            m_propertyTable.RowStyles[rowIndex].Height = expanded ? 0F : GroupHeaderRowHeight;
        }

        private void SetGroupRowVisible(int rowIndex, bool visible)
        {
            // Hides or shows both cells of the row and sets its height to 0 or 28 px, so hidden
            // rows take no space.
            Control label = m_propertyTable.GetControlFromPosition(0, rowIndex);
            Control value = m_propertyTable.GetControlFromPosition(1, rowIndex);
            if (label != null)
            {
                label.Visible = visible;
            }
            if (value != null)
            {
                value.Visible = visible;
            }
            m_propertyTable.RowStyles[rowIndex].Height = visible ? PropertyRowHeight : 0F;
        }

        private void UpdateLabelResizeHandleBounds()
        {
            // Uses the first column's width as the label boundary and places an 8 px handle just
            // left of it, spanning the table height less 2 px at each end, at least 24 px tall.
            int boundaryX = (int)Math.Round(m_propertyTable.ColumnStyles[0].Width);
            int top = m_propertyTable.Top + 2;
            int height = Math.Max(24, m_propertyTable.Height - 4);
            m_labelResizeHandle.SetBounds(boundaryX - LabelResizeHandleWidth, top, LabelResizeHandleWidth, height);
            m_labelResizeHandle.BringToFront();
        }

        private void PropertyTableHost_Resize(object sender, EventArgs e)
        {
            // The label column width is set first, then the combo layout, then a deferred layout
            // refresh is scheduled.
            ApplyBestLabelColumnWidth();
            ApplyComboLayoutProfile();
            ScheduleLayoutRefresh();
        }
    }
}
