/*
 * Builds and refreshes the editor rows for a document's configured properties inside the shared
 * property table. RebuildConfiguredPropertyRowsFromScratch first tears down the previous rows with
 * ClearConfiguredPropertyRows. It then adds one label-plus-editor row per property, in collapsible
 * groups when there are at least two groups and as a flat list otherwise. Next,
 * PopulateConfiguredPropertyValues copies values, read-only state and "*varies*" styling into the
 * new editors. The first eight table rows belong to fixed content and are never touched. The row
 * lists, group lists, tooltip and caches are kept in step by the clear and dispose methods.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using PropertyTools.Configuration;
using PropertyTools.Utilities;

namespace PropertyTools.UI
{
    internal sealed partial class PropertyPanelControl : UserControl
    {
        /// <summary>
        /// Rebuilds all configured rows: clear, create rows, fill values, apply theme, then pass on
        /// the scroll-wheel setting. The theme and scroll-wheel steps run only after every editor
        /// exists, so they reach each new control. With no defined properties it returns right
        /// after clearing, leaving just the eight fixed rows.
        /// </summary>
        private void RebuildConfiguredPropertyRowsFromScratch()
        {
            var perf = Stopwatch.StartNew();
            // Clearing first drops the old rows, group rows and row styles, so rows added below
            // start again at table row 8.
            ClearConfiguredPropertyRows();
            var clearMs = perf.ElapsedMilliseconds;

            var definedProperties = m_loadedValues.DefinedProperties;
            var definedPropertyGroups = m_loadedValues.DefinedPropertyGroups;
            if (definedProperties == null || definedProperties.Count == 0)
                return;

            // Table rows 0 to 7 are reserved for the fixed content above the configured
            // properties; ClearConfiguredPropertyRows trims the table back to this same count.
            int currentRow = ConfiguredPropertiesStartRowIndex;
            // Group headers are used only when at least two groups are defined; a single group or
            // none gives the flat list in the else branch.
            if (definedPropertyGroups != null && definedPropertyGroups.Count >= 2)
            {
                // The expanded-state list is indexed in parallel with m_configuredGroupRows, so it
                // is rebuilt here from each group's CollapsedByDefault.
                m_configuredGroupExpandedStates.Clear();
                int propertyIndex = 0;
                foreach (var group in definedPropertyGroups)
                {
                    bool expanded = !group.CollapsedByDefault;
                    m_configuredGroupExpandedStates.Add(expanded);

                    var toggleButton = CreateGroupToggleButton();
                    var headerLabel = CreateGroupHeaderLabel(group.Name);
                    // The group index is the position this group's ConfiguredGroupRow will take
                    // once it is added after its property rows. The toggle button keeps that index
                    // in its Tag for the click handler.
                    int groupIndex = m_configuredGroupRows.Count;
                    toggleButton.Tag = groupIndex;
                    toggleButton.Click += ConfiguredGroupToggleButton_Click;
                    toggleButton.MouseEnter += ConfiguredGroupToggleButton_MouseEnter;
                    toggleButton.MouseLeave += ConfiguredGroupToggleButton_MouseLeave;

                    // Every group after the first gets a 10-pixel separator row spanning both
                    // columns before its header. The separator's Tag holds its own table row
                    // number.
                    if (groupIndex > 0)
                    {
                        var separator = new Panel
                        {
                            Dock = DockStyle.Fill,
                            Margin = Padding.Empty,
                            BackColor = m_currentColors.Background,
                            Tag = currentRow
                        };
                        separator.Paint += GroupSeparator_Paint;

                        // RowCount is raised before each Controls.Add so the target row exists;
                        // one RowStyle is added per row to keep styles aligned with row indices.
                        m_propertyTable.RowCount = currentRow + 1;
                        m_propertyTable.RowStyles.Add(new RowStyle(SizeType.Absolute, GroupSeparatorRowHeight));
                        m_propertyTable.Controls.Add(separator, 0, currentRow);
                        m_propertyTable.SetColumnSpan(separator, 2);
                        m_configuredGroupSeparators.Add(separator);
                        currentRow++;
                    }

                    m_propertyTable.RowCount = currentRow + 1;
                    m_propertyTable.RowStyles.Add(new RowStyle(SizeType.Absolute, GroupHeaderRowHeight));
                    m_propertyTable.Controls.Add(toggleButton, 0, currentRow);
                    m_propertyTable.Controls.Add(headerLabel, 1, currentRow);
                    // Worked layout for groups holding 3 and 2 properties: header at 8, properties
                    // at 9 to 11, separator at 12, second header at 13, properties at 14 and 15.
                    int firstHeaderRow = currentRow;
                    int firstItemIndex = m_configuredPropertyRows.Count;
                    currentRow++;

                    // Properties are consumed in list order, each group taking its next
                    // PropertyCount entries. The loop stops early if the list runs out before a
                    // group's count is met.
                    for (int i = 0; i < group.PropertyCount && propertyIndex < definedProperties.Count; i++, propertyIndex++)
                    {
                        var property = definedProperties[propertyIndex];
                        var row = CreateConfiguredPropertyRow(property, currentRow);
                        m_configuredPropertyRows.Add(row);

                        m_propertyTable.RowCount = currentRow + 1;
                        m_propertyTable.RowStyles.Add(new RowStyle(SizeType.Absolute, GetConfiguredPropertyRowHeight(property)));
                        m_propertyTable.Controls.Add(row.Label, 0, currentRow);
                        m_propertyTable.Controls.Add(row.EditorHost, 1, currentRow);
                        currentRow++;
                    }

                    // The group row records its header row and the slice of
                    // m_configuredPropertyRows it owns, as start index plus count. In the 3-and-2
                    // example the second group gets start 3 and count 2.
                    m_configuredGroupRows.Add(new ConfiguredGroupRow(
                        groupIndex,
                        firstHeaderRow,
                        toggleButton,
                        headerLabel,
                        firstItemIndex,
                        m_configuredPropertyRows.Count - firstItemIndex));
                }

                // Runs after all groups exist, so the expanded or collapsed states apply to
                // complete groups.
                ApplyConfiguredGroupStates();
            }
            else
            {
                // Flat layout: one row per property from row 8 onward, with each row's height
                // taken from GetConfiguredPropertyRowHeight.
                foreach (var property in definedProperties)
                {
                    var row = CreateConfiguredPropertyRow(property, currentRow);
                    m_configuredPropertyRows.Add(row);

                    m_propertyTable.RowCount = currentRow + 1;
                    m_propertyTable.RowStyles.Add(new RowStyle(SizeType.Absolute, GetConfiguredPropertyRowHeight(property)));
                    m_propertyTable.Controls.Add(row.Label, 0, currentRow);
                    m_propertyTable.Controls.Add(row.EditorHost, 1, currentRow);
                    currentRow++;
                }
            }
            var rowsMs = perf.ElapsedMilliseconds;

            // Rows are created empty; values, editability and indicators are filled in a separate
            // pass over m_configuredPropertyRows.
            PopulateConfiguredPropertyValues(definedProperties);
            var populateMs = perf.ElapsedMilliseconds;

            ApplyConfiguredPropertyTheme();
            var themeMs = perf.ElapsedMilliseconds;

            PropagateScrollWheelSettingToEditors();
        }

        /// <summary>
        /// Undoes everything the rebuild added: group toggles, headers, separators, property rows,
        /// per-control state sets, tooltips and extra row styles. Group rows are disposed before
        /// property rows, and the group list is already empty by the time each property row is
        /// disposed.
        /// </summary>
        private void ClearConfiguredPropertyRows()
        {
            // The expression picker is closed before any row is disposed.
            CloseExpressionPickerDialog();
            m_comboDropDownWidthCache.Clear();
            foreach (var groupRow in m_configuredGroupRows)
            {
                // A toggle button may already be disposed, so it is checked first. It is then
                // removed from whatever parent it currently has, not only from the table.
                if (!groupRow.ToggleButton.IsDisposed)
                {
                    groupRow.ToggleButton.Parent?.Controls.Remove(groupRow.ToggleButton);
                    groupRow.ToggleButton.Dispose();
                }
                m_propertyTable.Controls.Remove(groupRow.HeaderLabel);
                groupRow.HeaderLabel.Dispose();
            }
            m_configuredGroupRows.Clear();
            m_configuredGroupExpandedStates.Clear();
            foreach (var separator in m_configuredGroupSeparators)
            {
                m_propertyTable.Controls.Remove(separator);
                separator.Dispose();
            }
            m_configuredGroupSeparators.Clear();

            // RemoveAll also wipes the tooltips of the permanent update and menu buttons, so those
            // two are set again right after.
            m_toolTip?.RemoveAll();
            if (m_toolTip != null)
            {
                if (m_updateButton != null)
                    m_toolTip.SetToolTip(m_updateButton, "Refresh values in property edit panel");
                if (m_menuButton != null)
                    m_toolTip.SetToolTip(m_menuButton, "Configure user options");
            }

            // Each row is disposed through DisposeConfiguredPropertyRow, so its entries in the
            // hover, read-only and drop-down-width collections go away with it.
            foreach (var row in m_configuredPropertyRows)
                DisposeConfiguredPropertyRow(row);

            m_configuredPropertyRows.Clear();
            // The varies sets only ever hold editors from configured rows, so they are emptied
            // together with the row list.
            m_variesTextBoxes.Clear();
            m_variesComboBoxes.Clear();

            // Removes row styles from the end until only the eight fixed rows remain, and sets
            // RowCount to match.
            while (m_propertyTable.RowStyles.Count > ConfiguredPropertiesStartRowIndex)
                m_propertyTable.RowStyles.RemoveAt(m_propertyTable.RowStyles.Count - 1);
            m_propertyTable.RowCount = ConfiguredPropertiesStartRowIndex;
        }

        /// <summary>
        /// Detaches one row's label and editor host from the table and disposes them, first
        /// removing the row's controls from the shared state collections.
        /// </summary>
        private void DisposeConfiguredPropertyRow(ConfiguredPropertyRow row)
        {
            // Any live group toggle button parented to this label is moved out first, since
            // disposing a WinForms control also disposes its child controls.
            if (row.Label != null)
            {
                foreach (var groupRow in m_configuredGroupRows)
                {
                    if (!groupRow.ToggleButton.IsDisposed && groupRow.ToggleButton.Parent == row.Label)
                        groupRow.ToggleButton.Parent.Controls.Remove(groupRow.ToggleButton);
                }
            }

            m_hoveredPropertyLabels.Remove(row.Label);
            m_propertyLabelReadOnlyStates.Remove(row.Label);
            if (row.ComboBox != null)
                m_comboDropDownWidthCache.Remove(row.ComboBox);

            m_propertyTable.Controls.Remove(row.Label);
            m_propertyTable.Controls.Remove(row.EditorHost);
            // Disposing the host also disposes the editor controls it contains, such as the text
            // box, combo boxes or mass label and button.
            row.EditorHost.Dispose();
            row.Label.Dispose();
        }

        /// <summary>
        /// Builds the label and editor controls for one property without adding them to the table;
        /// the caller places them at rowIndex. The branches are tested in a fixed order: the
        /// physical-mass special property first, then yes/no, BOM structure, material selector,
        /// list-backed and finally plain text.
        /// </summary>
        private ConfiguredPropertyRow CreateConfiguredPropertyRow(PropertyPanelPropertyValue property, int rowIndex)
        {
            // The label carries four child indicators: expression, not-in-list, type-conflict and
            // mandatory. Only the expression indicator gets a click handler here.
            var label = CreatePropertyLabel(property.DisplayName);
            var expressionIndicator = CreateExpressionIndicator();
            label.Controls.Add(expressionIndicator);
            expressionIndicator.Click += ExpressionIndicator_Click;
            var notInListIndicator = CreateNotInListIndicator();
            label.Controls.Add(notInListIndicator);
            var typeConflictIndicator = CreateTypeConflictIndicator();
            label.Controls.Add(typeConflictIndicator);
            var mandatoryBadge = CreateMandatoryIndicator();
            label.Controls.Add(mandatoryBadge);

            Control editorControl;
            Panel editorHost;
            ApplyShortcutTextBox textBox = null;
            CheckBox checkBox = null;
            ApplyShortcutComboBox comboBox = null;
            Label massValueLabel = null;
            Button massUpdateButton = null;
            ApplyShortcutComboBox materialLibraryComboBox = null;
            ApplyShortcutComboBox materialComboBox = null;
            // The mass row is chosen by the special-property catalog entry's name, compared
            // case-insensitively, before the property's declared type is looked at.
            if (SpecialPropertyCatalog.TryGet(property.Name, out SpecialPropertyDefinition massSpecial) &&
                string.Equals(massSpecial.Name, "¤ Physical Mass", StringComparison.OrdinalIgnoreCase))
            {
                massValueLabel = new Label
                {
                    AutoSize = false,
                    AutoEllipsis = true,
                    Dock = DockStyle.Fill,
                    Font = UiFontCache.Get("Segoe UI", 8.5F),
                    TextAlign = ContentAlignment.MiddleLeft,
                    Margin = Padding.Empty,
                    Text = string.Empty
                };

                massUpdateButton = new Button
                {
                    Text = "⟳",
                    Size = new Size(24, 22),
                    Dock = DockStyle.Right,
                    FlatStyle = FlatStyle.Flat,
                    TabStop = false,
                    Margin = new Padding(2, 0, 0, 0),
                    AccessibleName = "Update mass calculation",
                    AccessibleDescription = "Forces Inventor to recalculate the physical mass."
                };
                massUpdateButton.Click += UpdateMassButton_Click;
                m_toolTip.SetToolTip(massUpdateButton, "Update physical properties");
                // The button's text is cleared after the tooltip is set; its glyph comes from
                // MassUpdateButton_Paint instead.
                massUpdateButton.Text = string.Empty;
                massUpdateButton.Paint += MassUpdateButton_Paint;
                // The copy menu gets a lambda, so it reads the label's text when it runs, not the
                // empty text present at creation.
                massValueLabel.ContextMenuStrip = CreateMassCopyContextMenu(() => massValueLabel.Text, massUpdateButton);

                // The value label fills the space and the 24-pixel update button docks on its
                // right inside a 23-pixel-high host.
                var massHost = new Panel
                {
                    Dock = DockStyle.Fill,
                    Height = 23,
                    Margin = new Padding(0, 2, 0, 2),
                    Padding = Padding.Empty
                };
                massHost.Controls.Add(massValueLabel);
                massHost.Controls.Add(massUpdateButton);
                editorControl = massHost;
                editorHost = massHost;
            }
            else if (property.Type == PropertyPanelPropertyType.YesNo)
            {
                // The check box's Tag is the property Id, unlike the combo editors, whose Tag is
                // the whole property object.
                checkBox = new ThemedCheckBox
                {
                    Anchor = AnchorStyles.Left,
                    Margin = new Padding(0, 3, 0, 3),
                    Text = string.Empty,
                    Tag = property.Id
                };
                checkBox.CheckedChanged += EditorValueChanged;
                checkBox.KeyDown += CheckBox_KeyDown;
                checkBox.Leave += ConfiguredEditor_Leave;

                editorControl = checkBox;
                var checkHost = new Panel
                {
                    Dock = DockStyle.Fill,
                    Height = 22,
                    Margin = new Padding(0, 2, 0, 2),
                    Padding = Padding.Empty
                };
                checkHost.Controls.Add(checkBox);
                editorHost = checkHost;
            }
            else if (IsBomStructureProperty(property))
            {
                // BOM structure uses a fixed drop-down list of the catalog's BomStructureValues,
                // so unlike the general list branch it has no TextChanged or TextUpdate handler.
                ApplyPropertyLabelAlignment(label, PropertyLabelAlignmentMode.ComboEditor);
                comboBox = CreateComboBox();
                comboBox.HasCategoryItems = false;
                ResetComboItems(comboBox, SpecialPropertyCatalog.BomStructureValues);
                comboBox.DropDownStyle = ComboBoxStyle.DropDownList;
                comboBox.DrawItem += ComboBox_DrawItem;
                comboBox.ApplyShortcutRequested += EditorApplyShortcutRequested;
                comboBox.SelectedIndexChanged += EditorValueChanged;
                comboBox.SelectionChangeCommitted += ConfiguredComboBox_SelectionChangeCommitted;
                comboBox.MouseUp += ConfiguredComboBox_MouseUp;
                comboBox.KeyDown += ConfiguredComboBox_KeyDown;
                comboBox.Leave += ConfiguredEditor_Leave;
                comboBox.KeyPress += ConfiguredCombo_KeyPress;
                comboBox.Tag = property;
                editorControl = comboBox;
                editorHost = CreateComboEditorHost(comboBox);
            }
            else if (IsMaterialSelectorProperty(property))
            {
                // The material selector is two stacked list-only combos. The upper one lists
                // libraries from ListValues. The lower one lists that library's materials and is
                // filled during population.
                ApplyPropertyLabelAlignment(label, PropertyLabelAlignmentMode.ComboEditor);
                materialLibraryComboBox = CreateComboBox();
                materialLibraryComboBox.HasCategoryItems = false;
                ResetComboItems(materialLibraryComboBox, property.ListValues ?? Array.Empty<string>());
                materialLibraryComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
                materialLibraryComboBox.DrawItem += ComboBox_DrawItem;
                // A library change goes to MaterialLibraryComboBox_SelectedIndexChanged instead of
                // EditorValueChanged; only the material combo reports value changes directly.
                materialLibraryComboBox.SelectedIndexChanged += MaterialLibraryComboBox_SelectedIndexChanged;
                materialLibraryComboBox.SelectionChangeCommitted += ConfiguredComboBox_SelectionChangeCommitted;
                materialLibraryComboBox.KeyDown += ConfiguredComboBox_KeyDown;
                materialLibraryComboBox.Leave += ConfiguredEditor_Leave;
                materialLibraryComboBox.KeyPress += ConfiguredCombo_KeyPress;
                materialLibraryComboBox.Tag = property;

                materialComboBox = CreateComboBox();
                materialComboBox.HasCategoryItems = false;
                materialComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
                materialComboBox.DrawItem += ComboBox_DrawItem;
                materialComboBox.SelectedIndexChanged += EditorValueChanged;
                materialComboBox.SelectionChangeCommitted += ConfiguredComboBox_SelectionChangeCommitted;
                materialComboBox.KeyDown += ConfiguredComboBox_KeyDown;
                materialComboBox.Leave += ConfiguredEditor_Leave;
                materialComboBox.KeyPress += ConfiguredCombo_KeyPress;
                materialComboBox.Tag = property;

                var materialHost = new TableLayoutPanel
                {
                    Dock = DockStyle.Fill,
                    ColumnCount = 1,
                    RowCount = 2,
                    Margin = Padding.Empty,
                    Padding = Padding.Empty
                };
                // Two 24-pixel rows hold the library and material combos; their 2-pixel inner
                // margins separate them.
                materialHost.RowStyles.Add(new RowStyle(SizeType.Absolute, 24F));
                materialHost.RowStyles.Add(new RowStyle(SizeType.Absolute, 24F));
                materialLibraryComboBox.Dock = DockStyle.Fill;
                materialLibraryComboBox.Margin = new Padding(0, 0, 0, 2);
                materialComboBox.Dock = DockStyle.Fill;
                materialComboBox.Margin = new Padding(0, 2, 0, 0);
                materialHost.Controls.Add(materialLibraryComboBox, 0, 0);
                materialHost.Controls.Add(materialComboBox, 0, 1);
                editorControl = materialHost;

                // Frame height is the 60-pixel material row minus 4, so 56. With its 2-pixel top
                // and bottom margins it fills the table row exactly.
                var materialFrame = new Panel
                {
                    Dock = DockStyle.Fill,
                    Height = GetConfiguredPropertyRowHeight(property) - 4,
                    Margin = new Padding(0, 2, 0, 2),
                    Padding = new Padding(1)
                };
                materialFrame.Controls.Add(materialHost);
                editorHost = materialFrame;
            }
            else if (property.HasList)
            {
                ApplyPropertyLabelAlignment(label, PropertyLabelAlignmentMode.ComboEditor);
                // A list-only property whose items, or any linked list, contain category items
                // gets a tree drop-down instead of a combo box.
                if (property.ListOnly && (HasCategoryItems(property.ListItems) ||
                    (property.HasLinkedList && HasCategoryItemsInAnyLinkedList(property))))
                {
                    var treeDropDown = CreateTreeDropDown(property);
                    treeDropDown.ApplyShortcutRequested += EditorApplyShortcutRequested;
                    treeDropDown.EscapeRequested += EditorEscapeRequested;
                    treeDropDown.ValueSelected += EditorValueChanged;
                    treeDropDown.Leave += ConfiguredEditor_Leave;
                    treeDropDown.Tag = property;
                    editorControl = treeDropDown;
                    editorHost = CreateComboEditorHost(treeDropDown);

                    // Returns early with the tree drop-down as the last argument. Only
                    // NotInListIndicator is set on this row object.
                    return new ConfiguredPropertyRow(property, rowIndex, label, expressionIndicator, editorHost, editorControl, textBox, checkBox, comboBox, massValueLabel, massUpdateButton, materialLibraryComboBox, materialComboBox, treeDropDown)
                    {
                        NotInListIndicator = notInListIndicator
                    };
                }

                comboBox = CreateComboBox();
                comboBox.HasCategoryItems = false;
                // Items are loaded only when ListValues is present; null is passed for the
                // expanded category ids, so no categories start expanded.
                if (property.ListValues != null)
                    ResetComboItems(comboBox, GetComboListItems(property, null));
                // List-only properties get a non-editable drop-down list; otherwise free text can
                // be typed.
                comboBox.DropDownStyle = property.ListOnly ? ComboBoxStyle.DropDownList : ComboBoxStyle.DropDown;
                comboBox.DrawItem += ComboBox_DrawItem;
                comboBox.ApplyShortcutRequested += EditorApplyShortcutRequested;
                comboBox.EscapeRequested += EditorEscapeRequested;
                comboBox.TextChanged += EditorValueChanged;
                comboBox.SelectedIndexChanged += EditorValueChanged;
                comboBox.SelectionChangeCommitted += ConfiguredComboBox_SelectionChangeCommitted;
                comboBox.MouseUp += ConfiguredComboBox_MouseUp;
                comboBox.KeyDown += ConfiguredComboBox_KeyDown;
                comboBox.Leave += ConfiguredEditor_Leave;

                // List-only combos handle KeyPress, while free-text combos handle TextUpdate for
                // typed input.
                if (property.ListOnly)
                {
                    comboBox.KeyPress += ConfiguredCombo_KeyPress;
                    comboBox.Tag = property;
                }
                else
                {
                    comboBox.TextUpdate += ConfiguredCombo_TextUpdate;
                    comboBox.Tag = property;
                }
                editorControl = comboBox;
                editorHost = CreateComboEditorHost(comboBox);
            }
            else
            {
                // Any property not matched above, including types without a special branch, gets a
                // single-line text box.
                ApplyPropertyLabelAlignment(label, PropertyLabelAlignmentMode.TextEditor);
                textBox = CreateSingleLineTextBox();
                textBox.ApplyShortcutRequested += EditorApplyShortcutRequested;
                textBox.EscapeRequested += EditorEscapeRequested;
                textBox.TextChanged += EditorValueChanged;
                textBox.Leave += ConfiguredEditor_Leave;
                editorControl = textBox;
                editorHost = CreateTextEditorHost(textBox);
            }

            // Fields that do not apply to the chosen branch are passed as null. Population and
            // disposal tell the editor kinds apart by these nulls.
            return new ConfiguredPropertyRow(property, rowIndex, label, expressionIndicator, editorHost, editorControl, textBox, checkBox, comboBox, massValueLabel, massUpdateButton, materialLibraryComboBox, materialComboBox, null)
            {
                NotInListIndicator = notInListIndicator,
                TypeConflictIndicator = typeConflictIndicator,
                MandatoryBadge = mandatoryBadge
            };
        }

        /// <summary>
        /// Material rows are 60 pixels tall to fit the two stacked combos; every other row is 28.
        /// This value sets both the table RowStyle and the material frame height.
        /// </summary>
        private static int GetConfiguredPropertyRowHeight(PropertyPanelPropertyValue property)
        {
            if (!IsMaterialSelectorProperty(property))
                return PropertyRowHeight;
            return 60;
        }

        /// <summary>
        /// Copies current values and editability into each existing row. Rows are matched by Id, so
        /// a row whose Id is missing from definedProperties is skipped and keeps its old content.
        /// With duplicate Ids, the last property in the list wins.
        /// </summary>
        private void PopulateConfiguredPropertyValues(IReadOnlyList<PropertyPanelPropertyValue> definedProperties)
        {
            // Editing needs the loaded values to be editable, and the file must be writable unless
            // the option to edit read-only files is on. Each property's own IsReadOnly is also
            // checked.
            bool canEdit = m_loadedValues.CanEdit && (!m_loadedValues.IsReadOnly || m_allowEditingReadOnlyFiles);
            var definedPropertyById = new Dictionary<int, PropertyPanelPropertyValue>(definedProperties.Count);
            foreach (var property in definedProperties)
                definedPropertyById[property.Id] = property;

            foreach (var row in m_configuredPropertyRows)
            {
                if (!definedPropertyById.TryGetValue(row.Property.Id, out var property))
                    continue;

                row.Property = property;
                row.Label.Text = property.DisplayName;
                UpdateExpressionIndicator(row);
                UpdateMandatoryBadgeForRow(row, property);

                bool propertyEditable = canEdit && !property.IsReadOnly;
                // "*varies*" is the marker value for a property that differs across the selection;
                // it is matched exactly and case-sensitively.
                bool isVaries = string.Equals(property.TextValue, "*varies*", StringComparison.Ordinal);

                if (row.TextBox != null)
                {
                    row.TextBox.ReadOnly = !propertyEditable;
                    var templateText = row.IsExpressionEditMode ? property.ExpressionText : property.TextValue;
                    var text = templateText ?? string.Empty;
                    // Assignment happens only on a real change, so TextChanged and
                    // EditorValueChanged do not fire for unchanged values. In expression edit mode
                    // the expression text is shown instead of the value.
                    if (row.TextBox.Text != text)
                        row.TextBox.Text = text;
                    // ReadOnly is set before this call because the non-varies branch picks its
                    // color from textBox.ReadOnly. Varies styling applies only when the property
                    // is also editable.
                    ApplyVariesStyling(row.TextBox, isVaries && propertyEditable);
                }
                else if (row.TreeDropDown != null)
                {
                    row.TreeDropDown.IsReadOnly = !propertyEditable;
                    // The tree items are reset every pass; the selection is left alone while the
                    // row is in expression edit mode.
                    row.TreeDropDown.SetItems(property.ListItems, property.ListOnly);
                    if (!row.IsExpressionEditMode)
                        row.TreeDropDown.SelectedValue = property.TextValue ?? string.Empty;
                }
                else if (row.ComboBox != null)
                {
                    // Expression edit mode always allows typing, even for list-only properties.
                    row.ComboBox.DropDownStyle = row.IsExpressionEditMode ? ComboBoxStyle.DropDown : property.ListOnly ? ComboBoxStyle.DropDownList : ComboBoxStyle.DropDown;

                    var comboApply = row.ComboBox as ApplyShortcutComboBox;
                    if (comboApply != null)
                    {
                        comboApply.HasCategoryItems = HasCategoryItems(property.ListItems);
                        // IsReadOnly is written only when its current value disagrees with
                        // editability, which is the case when it equals propertyEditable.
                        if (comboApply.IsReadOnly == propertyEditable)
                            comboApply.IsReadOnly = !propertyEditable;
                    }
                    else if (row.ComboBox.Enabled != propertyEditable)
                        row.ComboBox.Enabled = propertyEditable;

                    var diskValue = row.IsExpressionEditMode ? property.ExpressionText : property.TextValue;
                    var text = diskValue ?? string.Empty;
                    // Expanded category ids are taken before the items are reset, so expanded
                    // categories stay expanded after the list is rebuilt.
                    var expandedCategoryIds = row.ComboBox is ApplyShortcutComboBox applyCombo ? applyCombo.ExpandedCategoryIds : null;
                    ResetComboItems(row.ComboBox, GetComboListItems(property, expandedCategoryIds));
                    // For a list-only linked list with no value, the first leaf item is shown
                    // instead of blank text; this is skipped in expression edit mode and when the
                    // list is empty.
                    if (!row.IsExpressionEditMode && property.HasLinkedList && property.ListOnly &&
                        string.IsNullOrEmpty(text) && row.ComboBox.Items.Count > 0)
                        text = GetFirstLeafComboValue(row.ComboBox);
                    SetComboText(row.ComboBox, text, true);
                    UpdateComboDropDownWidth(row.ComboBox);
                    ApplyVariesStylingCombo(row.ComboBox, isVaries && propertyEditable && !row.IsExpressionEditMode);
                    // Runs after the text is set, since the not-in-list indicator depends on the
                    // final combo text.
                    UpdateNotInListIndicator(row);
                }
                else if (row.MaterialLibraryComboBox != null && row.MaterialComboBox != null)
                {
                    if (row.MaterialLibraryComboBox != null)
                        row.MaterialLibraryComboBox.IsReadOnly = !propertyEditable;
                    if (row.MaterialComboBox != null)
                        row.MaterialComboBox.IsReadOnly = !propertyEditable;
                    ResetComboItems(row.MaterialLibraryComboBox, property.ListValues ?? Array.Empty<string>());
                    // The stored value is split into library and material. The material list is
                    // loaded for that library before the material text is set, so the material can
                    // be found in the list.
                    var split = SplitMaterialSelectorValue(property.TextValue);
                    var library = split.Item1;
                    var material = split.Item2;
                    SetComboText(row.MaterialLibraryComboBox, library, false);
                    ResetComboItems(row.MaterialComboBox, GetMaterialNamesForLibrary(library));
                    SetComboText(row.MaterialComboBox, material, false);
                    UpdateComboDropDownWidth(row.MaterialLibraryComboBox);
                    UpdateComboDropDownWidth(row.MaterialComboBox);
                }
                else if (row.MassValueLabel != null)
                {
                    // The mass value is normalized to a single line before display.
                    var text = NormalizeSingleLineValue(property.TextValue);
                    if (row.MassValueLabel.Text != text)
                        row.MassValueLabel.Text = text;
                    if (row.MassUpdateButton != null)
                        row.MassUpdateButton.Enabled = property.Exists && !m_loadedValues.PhysicalPropertiesUpToDate;
                }

                // This check sits outside the editor chain because yes/no rows leave every field
                // tested above null.
                if (row.CheckBox != null)
                {
                    if (row.CheckBox.Enabled != propertyEditable)
                        row.CheckBox.Enabled = propertyEditable;
                    if (row.CheckBox.Checked != property.BoolValue)
                        row.CheckBox.Checked = property.BoolValue;
                }

                UpdateConfiguredPropertyRowTooltip(row);
            }
        }

        /// <summary>
        /// Sets or clears varies styling on a text box. The set of varies text boxes ensures
        /// VariesTextBox_Enter is attached at most once and detached only when it was attached.
        /// </summary>
        private void ApplyVariesStyling(TextBox textBox, bool isVaries)
        {
            if (textBox == null)
                return;

            if (isVaries)
            {
                textBox.ForeColor = GetVariesForeColor();
                // HashSet.Add returns true only for a box not already in the set, so repeated
                // population passes never stack Enter handlers.
                if (m_variesTextBoxes.Add(textBox))
                {
                    textBox.Enter += VariesTextBox_Enter;
                }
            }
            else
            {
                // Restores the normal color for the box's current ReadOnly state, so ReadOnly must
                // already be set.
                textBox.ForeColor = GetTextBoxForeColor(textBox.ReadOnly);
                if (m_variesTextBoxes.Remove(textBox))
                {
                    textBox.Enter -= VariesTextBox_Enter;
                }
            }
        }

    }
}
