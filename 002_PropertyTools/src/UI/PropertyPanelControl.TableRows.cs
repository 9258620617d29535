/*
 * Builds and lays out the rows of a two-column property table: column 0 holds right-aligned labels
 * or group toggle buttons, and column 1 holds editors wrapped in host panels or group header
 * labels. Fixed rows 0–7 hold built-in groups that appear only when ShowDebugGroups is set. Rows
 * from 8 onward hold the configured properties of m_loadedValues, split into groups with separator
 * rows between them when there are at least two groups. UpdateConfiguredPropertyRows compares the
 * existing rows with the new property list and either refills values or rebuilds; a rebuild first
 * tries to reuse rows with a matching shape and falls back to a full rebuild if that declines or
 * throws. The label column width is measured from the label text unless the user has set one, and
 * it is always clamped to the panel.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PropertyTools.Utilities;

namespace PropertyTools.UI;

internal sealed partial class PropertyPanelControl : UserControl
{
    /// <summary>
    /// The label fills its cell and ends long text with an ellipsis instead of wrapping. Its paint
    /// and mouse events go to the panel's PropertyLabel_ handlers.
    /// </summary>
    private Label CreatePropertyLabel(string text)
    {
        Label label = new() { Text = text, AutoEllipsis = true, AutoSize = false, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleRight, Font = m_propertyLabelRegularFont, Margin = new Padding(0, 2, 10, 2) };
        label.Paint += PropertyLabel_PaintSingleLine;
        label.MouseEnter += PropertyLabel_MouseEnter;
        label.MouseMove += PropertyLabel_MouseMove;
        label.MouseLeave += PropertyLabel_MouseLeave;
        label.MouseUp += PropertyLabel_MouseUp;
        return label;
    }

    /// <summary>
    /// Shifts the label text with padding so it lines up with the editor beside it: one pixel off
    /// the bottom for text editors, two pixels on top for combo editors, and none otherwise. A null
    /// label is ignored.
    /// </summary>
    private static void ApplyPropertyLabelAlignment(Label label, PropertyLabelAlignmentMode alignmentMode)
    {
        if (label is null)
        {
            return;
        }

        label.Padding = alignmentMode switch
        {
            PropertyLabelAlignmentMode.TextEditor => new Padding(0, 0, 0, 1),
            PropertyLabelAlignmentMode.ComboEditor => new Padding(0, 2, 0, 0),
            _ => Padding.Empty
        };
    }

    /// <summary>
    /// Only size, spacing and accessibility text are set here; the caller assigns the tag and the
    /// click and hover handlers.
    /// </summary>
    private static Button CreateGroupToggleButton()
    {
        Button button = new()
        {
            AutoSize = false,
            Size = new Size(20, 20),
            Margin = Padding.Empty,
            Padding = Padding.Empty,
            ImageAlign = ContentAlignment.MiddleCenter,
            AccessibleName = "Toggle property group",
            AccessibleDescription = "Expands or collapses the property group."
        };

        return button;
    }

    /// <summary>
    /// A 24-pixel, left-aligned label that fills the header row's editor column.
    /// </summary>
    private static Label CreateGroupHeaderLabel(string text)
    {
        Label label = new()
        {
            Text = text,
            AutoSize = false,
            Dock = DockStyle.Fill,
            Height = 24,
            Font = UiFontCache.Get("Segoe UI", 8.5f, FontStyle.Regular),
            TextAlign = ContentAlignment.MiddleLeft,
            Margin = new Padding(0, 2, 0, 2)
        };

        return label;
    }

    /// <summary>
    /// A flat-bordered, single-line box that is docked to fill, so it stretches across whatever
    /// host panel it is added to.
    /// </summary>
    private static ApplyShortcutTextBox CreateSingleLineTextBox()
    {
        return new ApplyShortcutTextBox
        {
            AutoSize = false,
            Multiline = false,
            BorderStyle = BorderStyle.FixedSingle,
            Font = UiFontCache.Get("Segoe UI", PropertyValueFontSize),
            Dock = DockStyle.Fill,
            Margin = Padding.Empty
        };
    }

    /// <summary>
    /// Wraps an editor in a 23-pixel panel that fills the editor cell. The editor keeps its own
    /// docking, so a Fill-docked box from CreateSingleLineTextBox covers the whole host.
    /// </summary>
    private static Panel CreateTextEditorHost(Control editor)
    {
        Panel host = new()
        {
            Dock = DockStyle.Fill,
            Height = 23,
            Margin = new Padding(0, 2, 0, 2),
            Padding = Padding.Empty
        };

        host.Controls.Add(editor);

        return host;
    }

    /// <summary>
    /// Like CreateTextEditorHost, but one pixel taller, and the editor is positioned by hand
    /// instead of docked.
    /// </summary>
    private static Panel CreateComboEditorHost(Control editor)
    {
        Panel host = new()
        {
            Dock = DockStyle.Fill,
            Height = 24,
            Margin = new Padding(0, 2, 0, 2),
            Padding = Padding.Empty
        };

        // Undocking the editor, placing it at (1,1) and anchoring it left and right keeps a
        // one-pixel inset on each side that follows the host's width. The width is clamped at zero
        // because a fresh host may not have a usable client size yet. Example: a client width of
        // 200 gives an editor 198 wide.
        editor.Dock = DockStyle.None;
        editor.Location = new Point(1, 1);
        editor.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        editor.Width = Math.Max(0, host.ClientSize.Width - 2);
        host.Controls.Add(editor);

        return host;
    }

    /// <summary>
    /// An owner-drawn combo with fixed 19-pixel items. Its drop-down opening is routed to
    /// ComboBox_DropDown.
    /// </summary>
    private ApplyShortcutComboBox CreateComboBox()
    {
        ApplyShortcutComboBox comboBox = new()
        {
            DrawMode = DrawMode.OwnerDrawFixed,
            Font = UiFontCache.Get("Segoe UI", PropertyValueFontSize),
            Dock = DockStyle.None,
            Height = 19,
            FlatStyle = FlatStyle.Flat,
            IntegralHeight = false,
            ItemHeight = 19,
            Margin = Padding.Empty,
            MaxDropDownItems = 12
        };

        comboBox.DropDown += ComboBox_DropDown;

        return comboBox;
    }

    /// <summary>
    /// Takes its text, read-only and selection colours from the current theme colours at creation
    /// time. The items are loaded with the property's ListOnly flag. A selection is set only when
    /// TextValue is non-empty, so a null or empty value leaves the default selection.
    /// </summary>
    private CategorizedTreeDropDown CreateTreeDropDown(PropertyPanelPropertyValue property)
    {
        CategorizedTreeDropDown dropDown = new()
        {
            Font = UiFontCache.Get("Segoe UI", PropertyValueFontSize),
            Dock = DockStyle.None,
            Height = 19,
            Margin = Padding.Empty,
            TextBackColor = m_currentColors.ComboBoxBackground,
            TextForeColor = m_currentColors.ComboBoxForeground,
            ReadOnlyBackColor = m_currentColors.ReadOnlyTextBoxBackground,
            ReadOnlyForeColor = m_currentColors.ReadOnlyTextBoxForeground,
            SelectionBackColor = m_currentColors.ButtonHoverBackground,
            SelectionForeColor = m_currentColors.ButtonForeground
        };
        dropDown.SetItems(property.ListItems, property.ListOnly);
        if (!string.IsNullOrEmpty(property.TextValue))
        {
            dropDown.SelectedValue = property.TextValue;
        }

        return dropDown;
    }

    /// <summary>
    /// The 28-pixel row style is appended to the end of RowStyles, so it describes row rowIndex
    /// only when rowIndex equals the style count before the call.
    /// </summary>
    private void AddPropertyRow(int rowIndex, Control label, Control editor)
    {
        m_propertyTable.RowStyles.Add(new RowStyle(SizeType.Absolute, PropertyRowHeight));
        m_propertyTable.Controls.Add(label, 0, rowIndex);
        m_propertyTable.Controls.Add(editor, 1, rowIndex);
    }

    /// <summary>
    /// Same layout as AddPropertyRow, with the toggle button in the label column and the header
    /// text in the editor column.
    /// </summary>
    private void AddGroupHeaderRow(int rowIndex, Button toggleButton, Label headerLabel)
    {
        m_propertyTable.RowStyles.Add(new RowStyle(SizeType.Absolute, GroupHeaderRowHeight));
        m_propertyTable.Controls.Add(toggleButton, 0, rowIndex);
        m_propertyTable.Controls.Add(headerLabel, 1, rowIndex);
    }

    /// <summary>
    /// A width the user has set wins over the measured width. persistOverride is false here, so an
    /// automatic width is never stored as the user's choice.
    /// </summary>
    private void ApplyBestLabelColumnWidth()
    {
        SetLabelColumnWidth(m_userLabelColumnWidth ?? CalculateBestLabelColumnWidth(), false);
    }

    /// <summary>
    /// Measures each label as one unpadded line and adds 16 pixels of room. The result is the
    /// widest of these or LabelColumnMinWidth, whichever is larger, then clamped. Example: a widest
    /// label of 90 pixels gives 106 before clamping.
    /// </summary>
    private int CalculateBestLabelColumnWidth()
    {
        int width = LabelColumnMinWidth;
        foreach (Label label in GetMeasuredPropertyLabels())
        {
            Size size = TextRenderer.MeasureText(label.Text, label.Font, new Size(int.MaxValue, int.MaxValue), TextFormatFlags.NoPadding | TextFormatFlags.SingleLine);
            width = Math.Max(width, size.Width + 16);
        }

        return ClampLabelColumnWidth(width);
    }

    /// <summary>
    /// Yields the fixed labels first, if m_propertyLabels exists, then the label of every
    /// configured row, so both kinds take part in the width calculation.
    /// </summary>
    private IEnumerable<Label> GetMeasuredPropertyLabels()
    {
        if (m_propertyLabels is not null)
        {
            foreach (Label label in m_propertyLabels)
            {
                yield return label;
            }
        }

        foreach (ConfiguredPropertyRow row in m_configuredPropertyRows)
        {
            yield return row.Label;
        }
    }

    /// <summary>
    /// The available width is the larger of the table host's width and the content panel's width
    /// minus its horizontal padding.
    /// </summary>
    private int ClampLabelColumnWidth(int width)
    {
        int panelWidth = Math.Max(m_propertyTableHost.ClientSize.Width, m_contentPanel.ClientSize.Width - m_contentPanel.Padding.Horizontal);
        // Before layout has given the panel a width, only the minimum is enforced.
        if (panelWidth <= 0)
        {
            return Math.Max(LabelColumnMinWidth, width);
        }

        // The label column may take everything except 140 pixels kept for the value column, but
        // never less than LabelColumnMinWidth. On a narrow panel the minimum therefore wins over
        // the room left for the value column.
        int maxLabelWidth = Math.Max(LabelColumnMinWidth, panelWidth - 140);
        return Math.Clamp(width, LabelColumnMinWidth, maxLabelWidth);
    }

    /// <summary>
    /// The width is clamped, stored only when it comes from the user, and applied to column 0.
    /// </summary>
    private void SetLabelColumnWidth(int width, bool persistOverride)
    {
        int clampedWidth = ClampLabelColumnWidth(width);
        if (persistOverride)
        {
            m_userLabelColumnWidth = clampedWidth;
        }

        m_propertyTable.ColumnStyles[0].Width = clampedWidth;
        // The action panel's left padding equals the label column width, so its contents start at
        // the editor column.
        m_actionPanel.Padding = new Padding(clampedWidth, m_actionPanel.Padding.Top, m_actionPanel.Padding.Right, m_actionPanel.Padding.Bottom);
        UpdateLabelResizeHandleBounds();
        UpdatePreviewLayout();
    }

    /// <summary>
    /// All changes run between BeginPanelUpdate and EndPanelUpdate. The finally block ensures
    /// EndPanelUpdate also runs after the early return or an exception.
    /// </summary>
    private void UpdateGroupLayout()
    {
        BeginPanelUpdate();
        try
        {
            // Without debug groups, the fixed header rows 0 and 3 collapse to zero height, the
            // fixed rows 1, 2 and 4–7 are hidden, and only the configured rows are shown.
            if (!ShowDebugGroups)
            {
                m_propertyTable.RowStyles[Group1HeaderRowIndex].Height = 0;
                m_propertyTable.RowStyles[Group2HeaderRowIndex].Height = 0;
                SetGroupRowVisible(DescriptionRowIndex, false);
                SetGroupRowVisible(AuthorRowIndex, false);
                SetGroupRowVisible(TestListRowIndex, false);
                SetGroupRowVisible(TestComboRowIndex, false);
                SetGroupRowVisible(TestBoolRowIndex, false);
                SetGroupRowVisible(MassRowIndex, false);
                m_group1HeaderLabel.Visible = false;
                m_group2HeaderLabel.Visible = false;
                m_actionPanel.Visible = false;
                SetConfiguredPropertyRowsVisible(true);
                // Group states are applied only with two or more configured groups, the same
                // threshold that selects grouped mode during a rebuild.
                if (m_configuredGroupRows.Count >= 2)
                {
                    ApplyConfiguredGroupStates();
                }

                UpdatePreviewVisibility();
                UpdateContentScrollRange();
                UpdateLabelResizeHandleBounds();
                return;
            }

            // In debug mode the fixed groups are shown instead: the toggle buttons go into header
            // rows 0 and 3, rows 1–2 follow group 1, and rows 4–6 follow group 2. The configured
            // rows are hidden.
            ReparentGroupButton(m_group1ToggleButton, m_descriptionLabel, Group1HeaderRowIndex, m_group1Expanded);
            ReparentGroupButton(m_group2ToggleButton, m_testListLabel, Group2HeaderRowIndex, m_group2Expanded);
            SetGroupHeaderState(Group1HeaderRowIndex, m_group1Expanded);
            SetGroupHeaderState(Group2HeaderRowIndex, m_group2Expanded);
            SetGroupRowVisible(DescriptionRowIndex, m_group1Expanded);
            SetGroupRowVisible(AuthorRowIndex, m_group1Expanded);
            SetGroupRowVisible(TestListRowIndex, m_group2Expanded);
            SetGroupRowVisible(TestComboRowIndex, m_group2Expanded);
            SetGroupRowVisible(TestBoolRowIndex, m_group2Expanded);
            // Row 7 and the action panel need group 2 expanded and a part or assembly; the action
            // panel also needs a document.
            SetGroupRowVisible(MassRowIndex, m_group2Expanded && m_loadedValues.IsPartOrAssembly);
            m_actionPanel.Visible = m_group2Expanded && m_loadedValues.HasDocument && m_loadedValues.IsPartOrAssembly;
            SetConfiguredPropertyRowsVisible(false);
            UpdateGroupHeaderButtons();
            UpdatePreviewVisibility();
            UpdateContentScrollRange();
            UpdateLabelResizeHandleBounds();
        }
        finally
        {
            EndPanelUpdate();
        }
    }

    /// <summary>
    /// Shows or hides every configured control and sets its row height to match: 28 for group
    /// headers, the property's own height for property rows, GroupSeparatorRowHeight for
    /// separators, and 0 when hidden. An index outside the current row styles is skipped.
    /// </summary>
    private void SetConfiguredPropertyRowsVisible(bool visible)
    {
        foreach (ConfiguredGroupRow groupRow in m_configuredGroupRows)
        {
            groupRow.ToggleButton.Visible = visible;
            groupRow.HeaderLabel.Visible = visible;
            if (groupRow.TableRowIndex < m_propertyTable.RowStyles.Count)
            {
                m_propertyTable.RowStyles[groupRow.TableRowIndex].Height = visible ? GroupHeaderRowHeight : 0;
            }
        }

        foreach (ConfiguredPropertyRow row in m_configuredPropertyRows)
        {
            row.Label.Visible = visible;
            row.EditorHost.Visible = visible;
            if (row.RowIndex < m_propertyTable.RowStyles.Count)
            {
                m_propertyTable.RowStyles[row.RowIndex].Height = visible ? GetConfiguredPropertyRowHeight(row.Property) : 0;
            }
        }

        foreach (Panel separator in m_configuredGroupSeparators)
        {
            separator.Visible = visible;
            // A separator carries its row index in Tag; one without an int tag only has its
            // visibility changed.
            if (separator.Tag is int separatorRow && separatorRow < m_propertyTable.RowStyles.Count)
            {
                m_propertyTable.RowStyles[separatorRow].Height = visible ? GroupSeparatorRowHeight : 0;
            }
        }
    }

    /// <summary>
    /// Decides whether the new property list can reuse the existing controls unchanged. A null
    /// property list is treated as empty, and groups count only when there are at least two.
    /// </summary>
    private void UpdateConfiguredPropertyRows()
    {
        IReadOnlyList<PropertyPanelPropertyValue> properties = m_loadedValues.DefinedProperties ?? Array.Empty<PropertyPanelPropertyValue>();
        IReadOnlyList<PropertyGroupRenderInfo> groups = m_loadedValues.DefinedPropertyGroups;
        int expectedGroupCount = groups is not null && groups.Count >= 2 ? groups.Count : 0;

        // The force flag is cleared as it is read, so it applies to this update only.
        bool forced = ForceRebuildConfiguredRows;
        if (forced)
        {
            ForceRebuildConfiguredRows = false;
        }

        // Compare position by position.
        string mismatchReason = forced
            ? "forced"
            : m_configuredPropertyRows.Count != properties.Count
                ? $"row count {m_configuredPropertyRows.Count} -> {properties.Count}"
                : m_configuredGroupRows.Count != expectedGroupCount
                    ? $"group count {m_configuredGroupRows.Count} -> {expectedGroupCount}"
                    : null;
        // With equal row and group counts, each position is compared on Id, Type, HasList and
        // HasLinkedList, and the first difference ends the scan. Any non-null reason leads to a
        // rebuild.
        if (mismatchReason is null)
        {
            for (int i = 0; i < properties.Count; i++)
            {
                PropertyPanelPropertyValue current = m_configuredPropertyRows[i].Property;
                PropertyPanelPropertyValue next = properties[i];
                if (current.Id != next.Id
                    || current.Type != next.Type
                    || current.HasList != next.HasList
                    || current.HasLinkedList != next.HasLinkedList)
                {
                    mismatchReason = $"row {i}: id {current.Id}/{next.Id}; type {current.Type}/{next.Type}; " +
                        $"hasList {current.HasList}/{next.HasList}; hasLinkedList {current.HasLinkedList}/{next.HasLinkedList}";
                    break;
                }
            }
        }

        if (mismatchReason != null)
        {
            RebuildConfiguredPropertyRows();
        }
        else
        {
            // Every position still matches, so the controls stay in place and only their values
            // and colours are refreshed.
            PopulateConfiguredPropertyValues(properties);
            ApplyConfiguredPropertyTheme();
        }

        // Once the window handle exists, the preview layout is queued to run after the current
        // call returns. Without a handle BeginInvoke cannot be used, so it runs directly.
        if (IsHandleCreated)
        {
            BeginInvoke(new Action(UpdatePreviewLayout));
        }
        else
        {
            UpdatePreviewLayout();
        }
    }

    private void RebuildConfiguredPropertyRows()
    {
        // Reusing rows is tried first; if that declines or throws, the table is rebuilt from
        // scratch.
        if (TryRebuildConfiguredPropertyRowsInPlaceSafe())
        {
            return;
        }

        RebuildConfiguredPropertyRowsFromScratch();
    }

    private bool TryRebuildConfiguredPropertyRowsInPlaceSafe()
    {
        // Any exception is logged and reported as false, so the caller switches to the full
        // rebuild.
        try
        {
            return TryRebuildConfiguredPropertyRowsInPlace();
        }
        catch (Exception ex)
        {
            PropertyToolsLog.Write("PropertyPanelControl", "In-place row rebuild failed; falling back to a full rebuild.", ex);
            return false;
        }
    }

    /// <summary>
    /// Plans the row index of every header, separator and property, resizes the table to fit, and
    /// moves matching rows into place. It then disposes the rows not reused, reuses or recreates
    /// the group controls, and refills all values.
    /// </summary>
    private bool TryRebuildConfiguredPropertyRowsInPlace()
    {
        IReadOnlyList<PropertyPanelPropertyValue> properties = m_loadedValues.DefinedProperties;
        IReadOnlyList<PropertyGroupRenderInfo> groups = m_loadedValues.DefinedPropertyGroups;
        bool groupedMode = groups is not null && groups.Count >= 2;

        // Declines when there is nothing to reuse: no new properties or no existing rows.
        if (properties is null || properties.Count == 0 || m_configuredPropertyRows.Count == 0)
        {
            return RejectInPlaceRebuild("no rows to reuse");
        }

        // Declines when the table switches between flat and grouped layout, since the group
        // controls would have to be created or removed as a whole.
        if (groupedMode != m_configuredGroupRows.Count > 0)
        {
            return RejectInPlaceRebuild("grouping mode changed");
        }

        // Example plan: five properties in three groups with PropertyCount 2, 1 and 2 give header
        // 8, properties 9–10, separator 11, header 12, property 13, separator 14, header 15 and
        // properties 16–17, for a total of 18 rows.
        int[] propertyRows = new int[properties.Count];
        int[] groupHeaderRows = new int[groupedMode ? groups.Count : 0];
        int[] groupFirstProperty = new int[groupedMode ? groups.Count : 0];
        int[] groupPropertyCounts = new int[groupedMode ? groups.Count : 0];
        int nextRow = ConfiguredPropertiesStartRowIndex; // The fixed rows at the top of the table.
        int propertyIndex = 0;
        if (groupedMode)
        {
            for (int groupIndex = 0; groupIndex < groups.Count; groupIndex++)
            {
                if (groupIndex > 0)
                {
                    nextRow++; // Group separator row.
                }

                groupHeaderRows[groupIndex] = nextRow++;
                groupFirstProperty[groupIndex] = propertyIndex;

                int rowsInGroup = 0;
                // A group takes at most its PropertyCount properties and stops early when the
                // properties run out, so the recorded count can be lower than PropertyCount.
                while (propertyIndex < properties.Count && rowsInGroup < groups[groupIndex].PropertyCount)
                {
                    propertyRows[propertyIndex++] = nextRow++;
                    rowsInGroup++;
                }

                groupPropertyCounts[groupIndex] = rowsInGroup;
            }
        }
        else
        {
            // Without groups, the properties take consecutive rows starting at 8.
            while (propertyIndex < properties.Count)
            {
                propertyRows[propertyIndex++] = nextRow++;
            }
        }

        int totalRows = nextRow;

        if (totalRows == ConfiguredPropertiesStartRowIndex)
        {
            return RejectInPlaceRebuild("empty plan");
        }

        // Trims or extends RowStyles to exactly totalRows; added rows start at 28 pixels and get
        // their real heights below.
        while (m_propertyTable.RowStyles.Count > totalRows)
        {
            m_propertyTable.RowStyles.RemoveAt(m_propertyTable.RowStyles.Count - 1);
        }

        while (m_propertyTable.RowStyles.Count < totalRows)
        {
            m_propertyTable.RowStyles.Add(new RowStyle(SizeType.Absolute, PropertyRowHeight));
        }

        m_propertyTable.RowCount = totalRows;

        // A copy of the current rows serves as the pool, so each row can be taken out once it is
        // matched.
        List<ConfiguredPropertyRow> freshPool = new(properties.Count);
        foreach (ConfiguredPropertyRow row in m_configuredPropertyRows)
        {
            freshPool.Add(row);
        }

        List<ConfiguredPropertyRow> assigned = new(properties.Count);
        // For each new property in order, takes the first pooled row with the same shape. Each row
        // is used at most once, so two properties with the same shape get two different rows.
        for (int i = 0; i < properties.Count; i++)
        {
            PropertyPanelPropertyValue property = properties[i];
            ConfiguredPropertyRow reusable = null;
            for (int j = 0; j < freshPool.Count; j++)
            {
                if (ConfiguredPropertyValueShapeMatches(freshPool[j].Property, property))
                {
                    reusable = freshPool[j];
                    freshPool.RemoveAt(j);
                    break;
                }
            }

            // A reused row gets the new property, row index and height, and its existing label and
            // editor host are moved with SetRow instead of being re-added.
            if (reusable != null)
            {
                reusable.Property = property;
                reusable.RowIndex = propertyRows[i];
                m_propertyTable.RowStyles[reusable.RowIndex].Height = GetConfiguredPropertyRowHeight(property);
                m_propertyTable.SetRow(reusable.Label, reusable.RowIndex);
                m_propertyTable.SetRow(reusable.EditorHost, reusable.RowIndex);
                assigned.Add(reusable);
                continue;
            }

            // With no match, a new row is created and its controls are added at the planned index.
            ConfiguredPropertyRow created = CreateConfiguredPropertyRow(property, propertyRows[i]);
            m_propertyTable.RowStyles[created.RowIndex].Height = GetConfiguredPropertyRowHeight(property);
            m_propertyTable.Controls.Add(created.Label, 0, created.RowIndex);
            m_propertyTable.Controls.Add(created.EditorHost, 1, created.RowIndex);
            assigned.Add(created);
        }

        // Rows that were not matched are disposed, so they are no longer part of the table.
        foreach (ConfiguredPropertyRow leftover in m_configuredPropertyRows)
        {
            if (!assigned.Contains(leftover))
            {
                DisposeConfiguredPropertyRow(leftover);
            }
        }

        // The list now follows the new property order, so entry i belongs to properties[i].
        m_configuredPropertyRows = assigned;

        if (groupedMode)
        {
            // Group controls are reused only when the group count is unchanged and none of the
            // controls has been disposed.
            bool reuseGroups = m_configuredGroupRows.Count == groups.Count;
            if (reuseGroups)
            {
                for (int i = 0; i < m_configuredGroupRows.Count; i++)
                {
                    if (m_configuredGroupRows[i].ToggleButton.IsDisposed || m_configuredGroupRows[i].HeaderLabel.IsDisposed)
                    {
                        reuseGroups = false;
                        break;
                    }
                }
            }

            // Otherwise every group control and separator is removed and disposed, and the
            // controls are recreated, which also resets the expanded states.
            if (!reuseGroups)
            {
                foreach (ConfiguredGroupRow groupRow in m_configuredGroupRows)
                {
                    if (!groupRow.ToggleButton.IsDisposed)
                    {
                        groupRow.ToggleButton.Parent?.Controls.Remove(groupRow.ToggleButton);
                        groupRow.ToggleButton.Dispose();
                    }

                    m_propertyTable.Controls.Remove(groupRow.HeaderLabel);
                    groupRow.HeaderLabel.Dispose();
                }

                m_configuredGroupRows.Clear();
                foreach (Panel separator in m_configuredGroupSeparators)
                {
                    m_propertyTable.Controls.Remove(separator);
                    separator.Dispose();
                }

                m_configuredGroupSeparators.Clear();
                CreateConfiguredGroupControls(groups, groupHeaderRows, groupFirstProperty, groupPropertyCounts);
            }
            else
            {
                // Reused headers get the new name and row, and the separator above each header
                // after the first gets its height and new row. Its Tag is updated so
                // SetConfiguredPropertyRowsVisible finds it.
                for (int i = 0; i < m_configuredGroupRows.Count; i++)
                {
                    ConfiguredGroupRow groupRow = m_configuredGroupRows[i];
                    int headerRow = groupHeaderRows[i];
                    groupRow.HeaderLabel.Text = groups[i].Name;
                    m_propertyTable.RowStyles[headerRow].Height = GroupHeaderRowHeight;
                    m_propertyTable.SetRow(groupRow.ToggleButton, headerRow);
                    m_propertyTable.SetRow(groupRow.HeaderLabel, headerRow);

                    if (i > 0)
                    {
                        m_propertyTable.RowStyles[headerRow - 1].Height = GroupSeparatorRowHeight;
                        if (i - 1 < m_configuredGroupSeparators.Count)
                        {
                            Panel separator = m_configuredGroupSeparators[i - 1];
                            separator.Tag = headerRow - 1;
                            m_propertyTable.SetRow(separator, headerRow - 1);
                            m_propertyTable.SetColumnSpan(separator, 2);
                        }
                    }

                    // A new ConfiguredGroupRow records the new header row and property range while
                    // keeping the same button and label.
                    m_configuredGroupRows[i] = new ConfiguredGroupRow(i, headerRow, groupRow.ToggleButton, groupRow.HeaderLabel, groupFirstProperty[i], groupPropertyCounts[i]);
                }

                // Expanded states return to each group's default even when the controls are
                // reused, so expanding or collapsing from the previous document does not carry
                // over.
                for (int i = 0; i < groups.Count && i < m_configuredGroupExpandedStates.Count; i++)
                {
                    m_configuredGroupExpandedStates[i] = !groups[i].CollapsedByDefault;
                }
            }
        }

        // Values and colours are applied to all rows, reused or new. Group states come after that,
        // so collapsed groups hide their rows.
        PopulateConfiguredPropertyValues(properties);
        ApplyConfiguredPropertyTheme();
        if (groupedMode)
        {
            ApplyConfiguredGroupStates();
        }

        // Newly created editors also receive the scroll-wheel setting.
        PropagateScrollWheelSettingToEditors();

        return true;
    }

    /// <summary>
    /// A row is reusable only when Id, Type, HasList, HasLinkedList, ListOnly and Exists all match,
    /// which is stricter than the position check in UpdateConfiguredPropertyRows. A null on either
    /// side never matches. Other values are refilled afterwards by
    /// PopulateConfiguredPropertyValues.
    /// </summary>
    private static bool ConfiguredPropertyValueShapeMatches(PropertyPanelPropertyValue current, PropertyPanelPropertyValue next)
    {
        return current != null
            && next != null
            && current.Id == next.Id
            && current.Type == next.Type
            && current.HasList == next.HasList
            && current.HasLinkedList == next.HasLinkedList
            && current.ListOnly == next.ListOnly
            && current.Exists == next.Exists;
    }

    /// <summary>
    /// Always returns false, so the caller falls back to a full rebuild. Each call site names its
    /// case in the reason string.
    /// </summary>
    private static bool RejectInPlaceRebuild(string reason)
    {
        return false;
    }

    /// <summary>
    /// For each group, adds a separator row before every group but the first, then a 28-pixel
    /// header row with a toggle button and a name label.
    /// </summary>
    private void CreateConfiguredGroupControls(IReadOnlyList<PropertyGroupRenderInfo> groups, int[] groupHeaderRowIndexes, int[] groupFirstPropertyIndexes, int[] groupRowCounts)
    {
        // The expanded states are rebuilt from CollapsedByDefault, one entry per group in order.
        m_configuredGroupExpandedStates.Clear();
        for (int groupIndex = 0; groupIndex < groups.Count; groupIndex++)
        {
            m_configuredGroupExpandedStates.Add(!groups[groupIndex].CollapsedByDefault);
            if (groupIndex > 0)
            {
                int separatorRowIndex = groupHeaderRowIndexes[groupIndex] - 1;
                Panel separator = new()
                {
                    Dock = DockStyle.Fill,
                    Margin = Padding.Empty,
                    BackColor = m_currentColors.Background,
                    Tag = separatorRowIndex
                };
                // The separator spans both columns and keeps its row index in Tag for later
                // visibility changes.
                separator.Paint += GroupSeparator_Paint;
                m_propertyTable.RowStyles[separatorRowIndex].Height = GroupSeparatorRowHeight;
                m_propertyTable.Controls.Add(separator, 0, separatorRowIndex);
                m_propertyTable.SetColumnSpan(separator, 2);
                m_configuredGroupSeparators.Add(separator);
            }

            Button toggleButton = CreateGroupToggleButton();
            Label headerLabel = CreateGroupHeaderLabel(groups[groupIndex].Name);
            // The button's Tag is the group's position in m_configuredGroupRows. This equals
            // groupIndex when the list starts empty, as it does after the clear in the rebuild
            // path.
            int groupIndexCapture = m_configuredGroupRows.Count;
            toggleButton.Tag = groupIndexCapture;
            toggleButton.Click += ConfiguredGroupToggleButton_Click;
            toggleButton.MouseEnter += ConfiguredGroupToggleButton_MouseEnter;
            toggleButton.MouseLeave += ConfiguredGroupToggleButton_MouseLeave;
            int rowIndex = groupHeaderRowIndexes[groupIndex];
            m_propertyTable.RowStyles[rowIndex].Height = GroupHeaderRowHeight;
            m_propertyTable.Controls.Add(toggleButton, 0, rowIndex);
            m_propertyTable.Controls.Add(headerLabel, 1, rowIndex);
            m_configuredGroupRows.Add(new ConfiguredGroupRow(groupIndexCapture, rowIndex, toggleButton, headerLabel, groupFirstPropertyIndexes[groupIndex], groupRowCounts[groupIndex]));
        }
    }
}
