/*
 * Drives per-row visual state and editing in the property panel. Editors are recoloured for
 * read-only and mixed ("*varies*") values, and right-docked 15 px badges on row labels mark
 * expressions, disallowed values, mandatory fields and unparseable numbers. The label's right
 * padding is kept equal to the space those badges take. Dragging or double-clicking the resize
 * handle sets the label column width, and labels get hover styling and custom single-line
 * painting. Right-clicking an editable label puts that row alone into expression edit mode and
 * opens one modeless picker whose callback splices "<Name>" tokens into the row's editor.
 */
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.Json;
using PropertyTools.Configuration;
using PropertyTools.Utilities;
using IOPath = System.IO.Path;
using IOFile = System.IO.File;

namespace PropertyTools.UI
{
    internal sealed partial class PropertyPanelControl : UserControl
    {
        /// <summary>
        /// Read-only text boxes use the palette's read-only editor text colour. Editable ones use
        /// the normal text-box foreground from m_currentColors.
        /// </summary>
        private Color GetTextBoxForeColor(bool readOnly)
        {
            return readOnly ? GetReadOnlyEditorTextColor(m_currentColors) : m_currentColors.TextBoxForeground;
        }

        /// <summary>
        /// Same rule as the text-box variant, except that editable combos use the palette's
        /// combo-box foreground.
        /// </summary>
        private Color GetComboForeColor(bool readOnly)
        {
            return readOnly ? GetReadOnlyEditorTextColor(m_currentColors) : m_currentColors.ComboBoxForeground;
        }

        /// <summary>
        /// Colour for the "*varies*" placeholder. A dark palette gets a fixed colour; any other
        /// palette uses s_variesForeColor.
        /// </summary>
        private Color GetVariesForeColor()
        {
            return IsDarkThemePalette()
                ? Color.FromArgb(168, 176, 188)
                : s_variesForeColor;
        }

        /// <summary>
        /// Clears the "*varies*" placeholder when the box gains focus, so the user starts typing
        /// into an empty editor. The comparison is exact and ordinal, so any other text, including
        /// a value that merely contains the word, is left untouched.
        /// </summary>
        private void VariesTextBox_Enter(object? sender, EventArgs e)
        {
            if (sender is TextBox textBox && string.Equals(textBox.Text, "*varies*", StringComparison.Ordinal))
            {
                textBox.Text = string.Empty;
                // Restores the normal editor colour, replacing the placeholder colour set for the
                // mixed-value display.
                textBox.ForeColor = GetTextBoxForeColor(textBox.ReadOnly);
            }
        }

        /// <summary>
        /// Switches a combo into or out of mixed-value display. m_variesComboBoxes records which
        /// combos carry the placeholder hook. Because Add and Remove return true only on a real
        /// change, calling this twice with the same flag never subscribes or unsubscribes
        /// VariesCombo_Enter twice.
        /// </summary>
        private void ApplyVariesStylingCombo(ComboBox comboBox, bool isVaries)
        {
            if (comboBox is null)
            {
                return;
            }

            if (isVaries)
            {
                // DropDown lets the combo show free text such as the placeholder. A DropDownList
                // combo only shows text that matches one of its items.
                comboBox.DropDownStyle = ComboBoxStyle.DropDown;
                comboBox.ForeColor = GetVariesForeColor();
                if (m_variesComboBoxes.Add(comboBox))
                {
                    comboBox.Enter += VariesCombo_Enter;
                }
            }
            else
            {
                // Only an ApplyShortcutComboBox whose IsReadOnly is true gets the read-only
                // colour; any other ComboBox is treated as editable. The DropDownStyle set in the
                // mixed case is left as it is.
                comboBox.ForeColor = GetComboForeColor(comboBox is ApplyShortcutComboBox { IsReadOnly: true });
                if (m_variesComboBoxes.Remove(comboBox))
                {
                    comboBox.Enter -= VariesCombo_Enter;
                }
            }
        }

        /// <summary>
        /// Focus counterpart of VariesTextBox_Enter for combos. It only fires for combos that
        /// ApplyVariesStylingCombo has registered.
        /// </summary>
        private void VariesCombo_Enter(object? sender, EventArgs e)
        {
            if (sender is ComboBox comboBox && string.Equals(comboBox.Text, "*varies*", StringComparison.Ordinal))
            {
                comboBox.Text = string.Empty;
                comboBox.ForeColor = GetComboForeColor(comboBox is ApplyShortcutComboBox { IsReadOnly: true });
            }
        }

        /// <summary>
        /// Splits a "category|display" selector value at the first '|' only. "Metals|Steel" gives
        /// ("Metals", "Steel"), "Steel" gives ("Steel", "") and null gives ("", ""). "A|B|C" gives
        /// ("A", "B|C") because the count of 2 keeps later separators in the second part.
        /// </summary>
        private static (string CategoryName, string DisplayName) SplitMaterialSelectorValue(string? value)
        {
            string[] parts = (value ?? string.Empty).Split('|', 2, StringSplitOptions.None);
            return (parts.Length > 0 ? parts[0] : string.Empty, parts.Length > 1 ? parts[1] : string.Empty);
        }

        /// <summary>
        /// Rest (non-hovered) colour for the group toggle arrows, chosen by whether the current
        /// palette is dark.
        /// </summary>
        private Color GetGroupArrowRestColor()
        {
            return IsDarkThemePalette()
                ? Color.FromArgb(155, 162, 175)
                : Color.FromArgb(110, 110, 110);
        }

        /// <summary>
        /// Builds the hidden, right-docked 15x15 expression badge for a row label, with no image
        /// yet. It is the only badge with a hand cursor and hover handlers; those handlers retheme
        /// it through ExpressionIndicator_MouseEnter and ExpressionIndicator_MouseLeave.
        /// </summary>
        private PictureBox CreateExpressionIndicator()
        {
            var indicator = new PictureBox
            {
                Visible = false,
                Size = new Size(15, 15),
                Dock = DockStyle.Right,
                Margin = Padding.Empty,
                Padding = Padding.Empty,
                BackColor = Color.Transparent,
                SizeMode = PictureBoxSizeMode.CenterImage,
                Cursor = Cursors.Hand,
                TabStop = false
            };
            SetToolTip(indicator, "Property controlled with expression.\nClick to edit or finish edit");
            indicator.MouseEnter += ExpressionIndicator_MouseEnter;
            indicator.MouseLeave += ExpressionIndicator_MouseLeave;
            return indicator;
        }

        /// <summary>
        /// Hidden badge for values outside the allowed list. It has a fixed tooltip and no hover
        /// handling.
        /// </summary>
        private PictureBox CreateNotInListIndicator()
        {
            var indicator = new PictureBox
            {
                Visible = false,
                Size = new Size(15, 15),
                Dock = DockStyle.Right,
                Margin = Padding.Empty,
                Padding = Padding.Empty,
                BackColor = Color.Transparent,
                SizeMode = PictureBoxSizeMode.CenterImage,
                Cursor = Cursors.Default,
                TabStop = false
            };
            SetToolTip(indicator, "Value is not an allowed value for this property");
            return indicator;
        }

        /// <summary>
        /// Unlike the other badges, this one gets no tooltip or image here.
        /// UpdateTypeConflictIndicator sets both, and the tooltip text depends on the value.
        /// </summary>
        private PictureBox CreateTypeConflictIndicator()
        {
            return new PictureBox
            {
                Visible = false,
                Size = new Size(15, 15),
                Dock = DockStyle.Right,
                Margin = Padding.Empty,
                Padding = Padding.Empty,
                BackColor = Color.Transparent,
                SizeMode = PictureBoxSizeMode.CenterImage,
                Cursor = Cursors.Default,
                TabStop = false
            };
        }

        /// <summary>
        /// Hidden mandatory badge. UpdateMandatoryBadgeForRow loads its image and toggles its
        /// visibility.
        /// </summary>
        private PictureBox CreateMandatoryIndicator()
        {
            var indicator = new PictureBox
            {
                Visible = false,
                Size = new Size(15, 15),
                Dock = DockStyle.Right,
                Margin = Padding.Empty,
                Padding = Padding.Empty,
                BackColor = Color.Transparent,
                SizeMode = PictureBoxSizeMode.CenterImage,
                Cursor = Cursors.Default,
                TabStop = false
            };
            SetToolTip(indicator, "Mandatory — a value is required before applying.");
            return indicator;
        }

        // Show/hide the mandatory badge for a row. Yes/No always carries a
        // value, so the badge is never shown there.
        private void UpdateMandatoryBadgeForRow(ConfiguredPropertyRow row, PropertyPanelPropertyValue property)
        {
            // Visibility depends only on the property's flags, not on whether a value is present,
            // so a filled-in mandatory field still shows the badge.
            bool wantVisible = property.IsMandatory
                && property.Type != PropertyPanelPropertyType.YesNo;

            // Rows built without a badge are skipped entirely, which leaves their label padding
            // and ellipsis untouched.
            if (row.MandatoryBadge is null)
            {
                return;
            }

            bool wasVisible = row.MandatoryBadge.Visible;
            row.MandatoryBadge.Visible = wantVisible;

            // Load the badge glyph lazily, the first time it becomes visible.
            // Avoids paying for a PNG decode + bitmap allocation on every row
            // even when no property is mandatory.
            if (wantVisible && row.MandatoryBadge.Image is null)
            {
                // The source bitmap is loaded once and shared by every row's badge. If loading
                // returns null the field stays null, so the next row that becomes visible tries
                // again.
                Bitmap? src = m_mandatorySourceImage ??=
                    ThemeImageHelper.LoadResourceBitmap("Mandatory.png");
                if (src is not null)
                {
                    row.MandatoryBadge.Image = src;
                }
            }

            // The label's AutoEllipsis is suppressed while a badge is showing
            // so an ellipsis can't land on top of the badge;
            // UpdateTypeConflictIndicator recomputes label.Padding.Right to
            // leave room for the indicators.
            if (wasVisible != wantVisible)
            {
                row.Label.AutoEllipsis = !wantVisible;
                // Runs only when visibility actually changed, so padding is not recomputed on
                // every refresh.
                UpdateTypeConflictIndicator(row);
            }
        }

        /// <summary>
        /// Decides whether a row shows the invalid-number alert, restyles its text box to match,
        /// and recomputes the label's right padding from every visible indicator. overrideTextValue
        /// lets callers check text not yet written into row.Property. When it is null, the stored
        /// TextValue is used.
        /// </summary>
        private void UpdateTypeConflictIndicator(ConfiguredPropertyRow row, string? overrideTextValue = null)
        {
            if (row?.TypeConflictIndicator is null)
            {
                return;
            }

            string? resolvedText = overrideTextValue ?? row.Property?.TextValue;
            string? tooltip = GetTypeConflictTooltip(row.Property, resolvedText);
            // GetTypeConflictTooltip returns null for anything other than an invalid number, so a
            // non-null tooltip is the only trigger for the alert.
            bool showIndicator = tooltip is not null;

            row.TypeConflictIndicator.Visible = showIndicator;
            // An empty string clears any tooltip left over from an earlier invalid value.
            SetToolTip(row.TypeConflictIndicator, tooltip ?? string.Empty);

            if (showIndicator && row.TypeConflictIndicator.Image is null)
            {
                // Shared, lazily loaded source image, following the same pattern as the mandatory
                // badge.
                Bitmap? src = m_typeConflictSourceImage ??=
                    ThemeImageHelper.LoadResourceBitmap("Exclemation.png");
                if (src is not null)
                {
                    row.TypeConflictIndicator.Image = src;
                }
            }

            if (row.TextBox is not null)
            {
                if (showIndicator)
                {
                    // Invalid values get the attention colours and a bold font. Combo and tree
                    // rows have no text box, so they keep their styling and only the badge
                    // appears.
                    row.TextBox.BackColor = GetAttentionBackgroundColor();
                    row.TextBox.ForeColor = GetAttentionForegroundColor();
                    row.TextBox.Font = UiFontCache.Get("Segoe UI", PropertyValueFontSize, FontStyle.Bold);
                }
                else
                {
                    // The base colours come from the text box's own ReadOnly flag, so read-only
                    // boxes return to the read-only palette once an alert clears.
                    row.TextBox.BackColor = GetTypeConflictBaseBackColor(row.TextBox);
                    row.TextBox.ForeColor = GetTypeConflictBaseForeColor(row.TextBox);
                    row.TextBox.Font = UiFontCache.Get("Segoe UI", PropertyValueFontSize, FontStyle.Regular);
                }
            }

            // Reserve label.Padding.Right for every indicator that actually
            // occupies a cell — expression-link, not-in-list, mandatory badge,
            // and the type-conflict alert.
            bool expressionVisible = row.ExpressionIndicator?.Visible ?? false;
            bool notInListVisible = row.NotInListIndicator?.Visible ?? false;
            bool mandatoryVisible = row.MandatoryBadge?.Visible ?? false;

            // Each visible indicator claims one 15 px cell plus a 1 px margin. With the expression
            // and mandatory badges visible and a valid value, the padding is 2 x 16 = 32 px; with
            // nothing visible it is Padding.Empty.
            int indicatorCount =
                  (expressionVisible ? 1 : 0)
                + (notInListVisible ? 1 : 0)
                + (mandatoryVisible ? 1 : 0)
                + (showIndicator ? 1 : 0);
            const int indicatorCellWidth = 15;
            const int indicatorCellMargin = 1;
            int pad = indicatorCount > 0
                ? indicatorCount * (indicatorCellWidth + indicatorCellMargin)
                : 0;
            row.Label.Padding = pad > 0
                ? new Padding(0, 0, pad, 0)
                : Padding.Empty;
        }

        /// <summary>
        /// Base background used when no alert is shown, chosen by the text box's ReadOnly flag.
        /// </summary>
        private Color GetTypeConflictBaseBackColor(TextBox textBox)
        {
            return textBox.ReadOnly
                ? m_currentColors.ReadOnlyTextBoxBackground
                : m_currentColors.TextBoxBackground;
        }

        private Color GetTypeConflictBaseForeColor(TextBox textBox)
        {
            return textBox.ReadOnly
                ? GetReadOnlyEditorTextColor(m_currentColors)
                : m_currentColors.TextBoxForeground;
        }

        /// <summary>
        /// Returns a tooltip explaining why a Number property's text is not a number, or null when
        /// there is nothing to flag. Null comes back for a null property, any non-Number type,
        /// blank text, or text that parses. The result doubles as the validity test in
        /// UpdateTypeConflictIndicator.
        /// </summary>
        internal static string? GetTypeConflictTooltip(PropertyPanelPropertyValue? property, string? overrideTextValue = null)
        {
            if (property is null)
            {
                return null;
            }

            if (property.Type == PropertyPanelPropertyType.Number)
            {
                // Passed-in text takes priority over the stored TextValue, and a null TextValue
                // counts as blank.
                string textValue = overrideTextValue ?? property.TextValue ?? string.Empty;

                if (string.IsNullOrWhiteSpace(textValue))
                {
                    return null;
                }

                // A value that parses neither with the active culture nor
                // with the invariant culture is not a valid number.
                bool inventorParsed = double.TryParse(textValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out _);
                // Both tries allow thousands separators and exponents. "1.234,5" parses under a
                // German current culture, while "1,234.5" fails there but succeeds under the
                // invariant fallback. "12 mm" fails both and produces a tooltip.
                if (!inventorParsed)
                {
                    inventorParsed = double.TryParse(textValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out _);
                }

                if (!inventorParsed)
                {
                    // Clarify the source-of-invalidity. Expression-driven
                    // rows can yield an evaluated value like "XXX" even
                    // when the row's expression text is itself syntactically
                    // fine (e.g. "<Width>+10" with Width = "XXX"); tell the
                    // user that the expression result is bad, not the
                    // expression itself.
                    return string.IsNullOrWhiteSpace(property.ExpressionText)
                        ? $"Value '{textValue}' is not a valid number for this Number property."
                        : $"Expression '{property.ExpressionText}' evaluates to '{textValue}' which is not a valid number.";
                }
            }

            return null;
        }

        /// <summary>
        /// Fixed pixel sizes for the apply button, its gap and the dropdown arrow width, returned
        /// as one tuple so layout code reads them from a single place.
        /// </summary>
        private static (int ButtonWidth, int ButtonHeight, int ButtonGap, int DropDownButtonWidth) GetReleaseComboLayoutMetrics()
        {
            const int applyButtonWidth = 32;
            const int applyButtonHeight = 26;
            const int applyToButtonGap = 2;
            const int dropDownButtonWidth = 17;

            return (applyButtonWidth, applyButtonHeight, applyToButtonGap, dropDownButtonWidth);
        }

        /// <summary>
        /// Copies m_allowScrollWheelInLists into the two test combos and into every configured
        /// row's combo, material library combo, material combo and tree dropdown. The flag is
        /// copied rather than bound, so a later change reaches editors only when this runs again.
        /// </summary>
        private void PropagateScrollWheelSettingToEditors()
        {
            // Apply the panel's allow-scroll-wheel setting to every editor
            // widget that can host an open dropdown.
            SetComboScrollWheel(m_testListComboBox);
            SetComboScrollWheel(m_testComboComboBox);

            foreach (ConfiguredPropertyRow row in m_configuredPropertyRows)
            {
                SetComboScrollWheel(row.ComboBox);
                SetComboScrollWheel(row.MaterialLibraryComboBox);
                SetComboScrollWheel(row.MaterialComboBox);
                if (row.TreeDropDown is not null)
                {
                    row.TreeDropDown.AllowScrollWheel = m_allowScrollWheelInLists;
                }
            }
        }

        /// <summary>
        /// Accepts null so that rows lacking a given kind of combo can be passed straight through.
        /// </summary>
        private void SetComboScrollWheel(ApplyShortcutComboBox? combo)
        {
            if (combo is not null)
            {
                combo.AllowScrollWheel = m_allowScrollWheelInLists;
            }
        }

        /// <summary>
        /// Returns exactly the values of GetReleaseComboLayoutMetrics.
        /// </summary>
        private (int ButtonWidth, int ButtonHeight, int ButtonGap, int DropDownButtonWidth) GetComboLayoutMetrics()
        {
            return GetReleaseComboLayoutMetrics();
        }

        /// <summary>
        /// Starts a column drag. Screen coordinates are recorded instead of e.X because the handle
        /// moves as the column widens, which would make handle-relative positions drift. Capturing
        /// the mouse keeps MouseMove and MouseUp arriving after the pointer leaves the handle.
        /// </summary>
        private void LabelResizeHandle_MouseDown(object? sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
            {
                return;
            }

            m_isResizingLabelColumn = true;
            m_labelResizeStartScreenX = Cursor.Position.X;
            // ColumnStyles stores the width as a float; rounding gives the integer base for later
            // deltas.
            m_labelResizeStartWidth = (int)Math.Round(m_propertyTable.ColumnStyles[0].Width);
            m_labelResizeHandle!.Capture = true;
        }

        private void LabelResizeHandle_MouseMove(object? sender, MouseEventArgs e)
        {
            if (!m_isResizingLabelColumn)
            {
                return;
            }

            // The width is always the start width plus the total screen movement, never
            // accumulated per event, so coalesced moves cannot drift. For example, a start of 120
            // px with the pointer 30 px left of where it went down calls SetLabelColumnWidth(90,
            // true).
            int deltaX = Cursor.Position.X - m_labelResizeStartScreenX;
            SetLabelColumnWidth(m_labelResizeStartWidth + deltaX, true);
        }

        /// <summary>
        /// Double-click clears m_userLabelColumnWidth and ends any drag the first click began. It
        /// then applies the computed best width and notifies listeners.
        /// </summary>
        private void LabelResizeHandle_MouseDoubleClick(object? sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
            {
                return;
            }

            m_isResizingLabelColumn = false;
            m_labelResizeHandle!.Capture = false;
            m_userLabelColumnWidth = null;
            ApplyBestLabelColumnWidth();
            // Raised for resets too, so listeners also see widths that came from the best-fit
            // calculation.
            LabelColumnWidthChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Ends a drag and raises LabelColumnWidthChanged once per drag. A mouse-up with no drag in
        /// progress raises nothing.
        /// </summary>
        private void LabelResizeHandle_MouseUp(object? sender, MouseEventArgs e)
        {
            if (!m_isResizingLabelColumn)
            {
                return;
            }

            m_isResizingLabelColumn = false;
            m_labelResizeHandle!.Capture = false;
            LabelColumnWidthChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Redraws the hover arrow of whichever of the two group toggle buttons raised the event,
        /// keeping its current expanded state. Any other sender is ignored.
        /// </summary>
        private void GroupToggleButton_MouseEnter(object? sender, EventArgs e)
        {
            if (sender == m_group1ToggleButton)
            {
                RefreshGroupButtonImage(m_group1ToggleButton!, m_group1Expanded, true);
            }
            else if (sender == m_group2ToggleButton)
            {
                RefreshGroupButtonImage(m_group2ToggleButton!, m_group2Expanded, true);
            }
        }

        private void GroupToggleButton_MouseLeave(object? sender, EventArgs e)
        {
            if (sender == m_group1ToggleButton)
            {
                RefreshGroupButtonImage(m_group1ToggleButton!, m_group1Expanded, false);
            }
            else if (sender == m_group2ToggleButton)
            {
                RefreshGroupButtonImage(m_group2ToggleButton!, m_group2Expanded, false);
            }
        }

        /// <summary>
        /// Records the hovered label and rethemes it. A label missing from
        /// m_propertyLabelReadOnlyStates is treated as editable. Refresh repaints at once rather
        /// than waiting for the next paint cycle.
        /// </summary>
        private void PropertyLabel_MouseEnter(object? sender, EventArgs e)
        {
            if (sender is Label lbl)
            {
                m_hoveredPropertyLabels.Add(lbl);
                ApplyLabelTheme(lbl, m_currentColors, m_propertyLabelReadOnlyStates.TryGetValue(lbl, out bool isReadOnly) && isReadOnly, hovered: true);
                lbl.Refresh();
            }
        }

        /// <summary>
        /// Custom paint that draws label text right-aligned on one line with an end ellipsis,
        /// keeping it clear of child controls. Visible right-docked children, such as the indicator
        /// badges, narrow the text area by their widths. Visible children that start within 5 px of
        /// the left edge push the text start past their right edge plus 2 px.
        /// </summary>
        private static void PropertyLabel_PaintSingleLine(object? sender, PaintEventArgs e)
        {
            if (sender is not Label lbl || string.IsNullOrEmpty(lbl.Text))
            {
                return;
            }

            using (var bgBrush = new SolidBrush(lbl.BackColor))
            {
                e.Graphics.FillRectangle(bgBrush, lbl.ClientRectangle);
            }

            int leftOffset = 0;
            int rightOffset = 0;
            foreach (Control control in lbl.Controls)
            {
                if (!control.Visible)
                {
                    continue;
                }
                if (control.Dock == DockStyle.Right)
                {
                    rightOffset += control.Width;
                }
                else if (control.Left < 5)
                {
                    leftOffset = Math.Max(leftOffset, control.Right);
                }
            }

            // For a 200 px label with two visible right-docked 15 px badges, a 2 px inset on each
            // side gives 196 px, and subtracting 30 leaves 166 px for text starting at x = 2.
            // Label.Padding is not consulted here.
            var textRect = lbl.ClientRectangle;
            textRect.Inflate(-2, 0);
            if (leftOffset > 0)
            {
                textRect.X += leftOffset + 2;
                textRect.Width -= leftOffset + 2;
            }
            if (rightOffset > 0)
            {
                textRect.Width -= rightOffset;
            }

            TextFormatFlags flags = TextFormatFlags.Right
                | TextFormatFlags.VerticalCenter
                | TextFormatFlags.SingleLine
                | TextFormatFlags.EndEllipsis;

            TextRenderer.DrawText(e.Graphics, lbl.Text, lbl.Font, textRect, lbl.ForeColor, lbl.BackColor, flags);
        }

        /// <summary>
        /// Handles a pointer over a label that is not in m_hoveredPropertyLabels, such as after a
        /// leave with no matching enter, by applying the hover styling then. Once the label is
        /// recorded, further moves do nothing.
        /// </summary>
        private void PropertyLabel_MouseMove(object? sender, MouseEventArgs e)
        {
            if (sender is Label lbl)
            {
                if (!m_hoveredPropertyLabels.Contains(lbl))
                {
                    PropertyLabel_MouseEnter(sender, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Removes the hover record and reapplies the non-hover theme.
        /// </summary>
        private void PropertyLabel_MouseLeave(object? sender, EventArgs e)
        {
            if (sender is Label lbl)
            {
                m_hoveredPropertyLabels.Remove(lbl);
                ApplyLabelTheme(lbl, m_currentColors, m_propertyLabelReadOnlyStates.TryGetValue(lbl, out bool isReadOnly) && isReadOnly, hovered: false);
                lbl.Refresh();
            }
        }

        /// <summary>
        /// Releasing the right button on a label opens the expression menu, but only when the label
        /// maps to a configured row that CanEditRowAsExpression accepts. Every other case returns
        /// silently.
        /// </summary>
        private void PropertyLabel_MouseUp(object? sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right)
            {
                return;
            }

            if (sender is not Label label)
            {
                return;
            }

            if (!TryGetConfiguredPropertyRowByLabel(label, out ConfiguredPropertyRow? row))
            {
                return;
            }

            if (!CanEditRowAsExpression(row))
            {
                return;
            }

            ShowExpressionEditContextMenu(label, row, e.Location);
        }

        /// <summary>
        /// Single gate for expression editing. It runs before the menu is shown and again when its
        /// item is clicked, so the second check uses the state at click time. Checks run in order:
        /// missing row or property, per-property read-only, unsupported row kinds, then whether the
        /// loaded values allow edits.
        /// </summary>
        private bool CanEditRowAsExpression(ConfiguredPropertyRow? row)
        {
            if (row is null || row.Property is null)
            {
                return false;
            }

            // Per-property Read only blocks right-click expression edit.
            if (row.Property.IsReadOnly)
            {
                return false;
            }

            // Yes/No properties are bool-only and material rows are
            // picker-driven, not grammar-driven — neither route accepts an
            // expression.
            if (row.Property.Type == PropertyPanelPropertyType.YesNo
                || row.MassValueLabel is not null
                || row.MaterialLibraryComboBox is not null)
            {
                return false;
            }

            // No document/file — editing is globally disabled.
            return m_loadedValues.CanEdit && (!m_loadedValues.IsReadOnly || m_allowEditingReadOnlyFiles);
        }

        /// <summary>
        /// Builds a fresh one-item context menu at the click point. Closed fires whether the item
        /// was chosen or the menu was dismissed, so EndApplyShortcutSuspension always runs when the
        /// menu goes away.
        /// </summary>
        private void ShowExpressionEditContextMenu(Label label, ConfiguredPropertyRow row, Point location)
        {
            var contextMenu = new ContextMenuStrip();
            var menuItem = new ToolStripMenuItem("Edit expression");
            menuItem.Click += (_, __) => BeginExpressionEditFromContextMenu(row);
            contextMenu.Items.Add(menuItem);
            contextMenu.Closed += (_, __) => EndApplyShortcutSuspension();
            contextMenu.Show(label, location);
        }

        /// <summary>
        /// Nothing in the panel begins a suspension of the apply shortcut, so there is none to end.
        /// </summary>
        private void EndApplyShortcutSuspension()
        {
        }

        /// <summary>
        /// Switches one row into expression edit mode and opens the picker for it. The steps run in
        /// a fixed order: settle this row's expression text and leave edit mode on every other row.
        /// Then flag this row and show its expression, refresh indicator, tooltip and apply state,
        /// and only then open the dialog against the updated panel.
        /// </summary>
        private void BeginExpressionEditFromContextMenu(ConfiguredPropertyRow row)
        {
            if (row is null || !CanEditRowAsExpression(row))
            {
                return;
            }

            // The currently displayed text gets seeded as the starting
            // line only when the row has no expression yet; subsequent
            // edits don't overwrite a user's typed expression.
            if (string.IsNullOrWhiteSpace(row.Property!.ExpressionText))
            {
                // A text box showing "120" seeds "=120", and a typed "=W" seeds "==W", which
                // normalizes to "=W". Rows without a text box seed from the stored TextValue.
                string seedText = row.TextBox is not null
                    ? row.TextBox.Text
                    : (row.Property.TextValue ?? string.Empty);
                string expressionSeed = "=" + seedText;
                string normalizedSeed = NormalizeExpressionLeadingEquals(expressionSeed);
                // A record "with" expression produces a new instance, so row.Property is
                // reassigned rather than changed in place.
                row.Property = row.Property with { ExpressionText = normalizedSeed };
            }
            else
            {
                // Commit any pending display text into the canonical TextValue
                // before exiting edit mode. Without this, a user opening the
                // picker after 'typing something' would lose that text.
                CommitEditorTextToProperty(row);
                // A stored "===A+1" becomes "=A+1", so the editor never shows more than one
                // leading '='.
                row.Property = row.Property with { ExpressionText = NormalizeExpressionLeadingEquals(row.Property.ExpressionText) };
            }

            // Exit edit mode on every other row, committing their pending
            // text into Property.TextValue so the text doesn't disappear
            // when the row reverts to display layout.
            foreach (ConfiguredPropertyRow otherRow in m_configuredPropertyRows)
            {
                if (ReferenceEquals(otherRow, row))
                {
                    continue;
                }

                // CommitEditorTextToProperty skips rows already in expression edit mode, so editor
                // text from those rows is never copied into TextValue. Only rows in normal mode
                // have their text saved before ExitExpressionEditMode.
                CommitEditorTextToProperty(otherRow);
                ExitExpressionEditMode(otherRow);
                UpdateConfiguredPropertyRowTooltip(otherRow);
            }

            // Setting the flag first means CommitEditorTextToProperty skips this row from here on.
            row.IsExpressionEditMode = true;
            ShowExpressionInRowEditor(row);
            UpdateExpressionIndicator(row);
            UpdateConfiguredPropertyRowTooltip(row);
            UpdateApplyState();

            OpenExpressionPickerDialog(row);
        }

        // Mirror the row editor's display text into Property.TextValue.
        // Used before exiting edit mode so the display text isn't lost.
        private static void CommitEditorTextToProperty(ConfiguredPropertyRow row)
        {
            // Copies the visible editor value into Property.TextValue, using the first editor that
            // exists in the order text box, combo, tree dropdown. Property is replaced only when
            // the text differs ordinally, so unchanged rows keep the same record. Rows in
            // expression edit mode are skipped because their editor holds expression text rather
            // than a value.
            if (row is null || row.Property is null || row.IsExpressionEditMode)
            {
                return;
            }

            if (row.TextBox is not null)
            {
                string displayText = row.TextBox.Text ?? string.Empty;
                if (!string.Equals(displayText, row.Property.TextValue, StringComparison.Ordinal))
                {
                    row.Property = row.Property with { TextValue = displayText };
                }
            }
            else if (row.ComboBox is not null)
            {
                // For combos, the stored value comes from GetComboSelectedValue, and a null result
                // is stored as empty.
                string displayText = GetComboSelectedValue(row.ComboBox) ?? string.Empty;
                if (!string.Equals(displayText, row.Property.TextValue, StringComparison.Ordinal))
                {
                    row.Property = row.Property with { TextValue = displayText };
                }
            }
            else if (row.TreeDropDown is not null)
            {
                string displayText = row.TreeDropDown.SelectedValue ?? string.Empty;
                if (!string.Equals(displayText, row.Property.TextValue, StringComparison.Ordinal))
                {
                    row.Property = row.Property with { TextValue = displayText };
                }
            }
        }

        // Collapse any run of leading '=' into a single one. Empty input
        // yields a lone "=".
        private static string NormalizeExpressionLeadingEquals(string? text)
        {
            // "==W+1" gives "=W+1", "W+1" gives "=W+1", "=" stays "=", and null or "" gives "=".
            // Only '=' characters are counted, so a leading space stops the scan.
            if (string.IsNullOrEmpty(text))
            {
                return "=";
            }

            int i = 0;
            while (i < text.Length && text[i] == '=')
            {
                i++;
            }

            string rest = text.Substring(i);
            return "=" + rest;
        }

        // Normalize free-text expression input at commit time.
        // Input that is empty once '=' and whitespace are stripped becomes
        // empty (remove expression); otherwise the leading '=' run is
        // collapsed to one char.
        private static string NormalizeExpressionTextForCommit(string? text)
        {
            // " == " and null give "", which means no expression; "==W" gives "=W". Only the
            // emptiness test trims, so a non-empty result is built from the original input.
            string rawText = text ?? string.Empty;
            string expr = rawText.Trim().TrimStart('=').Trim();
            return expr.Length == 0
                ? string.Empty
                : NormalizeExpressionLeadingEquals(rawText);
        }

        /// <summary>
        /// Opens the modeless picker for one row. A missing or throwing ExpressionPickerSource, or
        /// null outputs, all leave empty lists, so the dialog always opens. Both auto-size
        /// callbacks run the external action, refresh row indicators, requery the source and push
        /// the new lists into the open dialog, logging failures instead of throwing.
        /// </summary>
        private void OpenExpressionPickerDialog(ConfiguredPropertyRow row)
        {
            // Close any previously-open picker dialog (only one at a time).
            CloseExpressionPickerDialog();

            IReadOnlyList<ExpressionPickerDialog.PropertyEntry> documentProperties = Array.Empty<ExpressionPickerDialog.PropertyEntry>();
            IReadOnlyList<ExpressionPickerDialog.PropertyEntry> inventorProperties = Array.Empty<ExpressionPickerDialog.PropertyEntry>();
            try
            {
                // The out lists start as empty arrays, so they stay valid when no handler is
                // attached or when it throws before assigning.
                ExpressionPickerSource?.Invoke(out documentProperties, out inventorProperties);
            }
            catch (Exception ex)
            {
                PropertyToolsLog.Write(nameof(PropertyPanelControl), "Expression picker source probe failed.", ex);
            }

            var dialog = new ExpressionPickerDialog(
                row.Property?.DisplayName ?? string.Empty,
                documentProperties ?? Array.Empty<ExpressionPickerDialog.PropertyEntry>(),
                inventorProperties ?? Array.Empty<ExpressionPickerDialog.PropertyEntry>(),
                onInsert: (propertyName) => InsertExpressionTokenIntoRow(row, propertyName),
                autoSizeProbe: AutoSizeProbe,
                colors: m_currentColors,
                onRunAutoSizeRequested: () => {
                    try
                    {
                        // RunAutoSizeCallback may be unset; the refresh steps still run in that
                        // case.
                        RunAutoSizeCallback?.Invoke();
                        // Refresh the dialog's chip-list + accordion so
                        // the user sees updated values without
                        // dismissing the dialog.
                        RefreshExpressionIndicators();
                        IReadOnlyList<ExpressionPickerDialog.PropertyEntry> newDoc = Array.Empty<ExpressionPickerDialog.PropertyEntry>();
                        IReadOnlyList<ExpressionPickerDialog.PropertyEntry> newInv = Array.Empty<ExpressionPickerDialog.PropertyEntry>();
                        ExpressionPickerSource?.Invoke(out newDoc, out newInv);
                        // Uses the field rather than the local dialog, so the refresh goes to
                        // whichever picker is current. After a close the field is null and nothing
                        // is refreshed.
                        m_expressionPickerDialog?.RefreshContent(newDoc, newInv);
                    }
                    catch (Exception ex) { PropertyToolsLog.Write(nameof(PropertyPanelControl), "AutoSize refresh in expression picker failed.", ex); }
                },
                onDeactivateAutoSizeRequested: () => {
                    try
                    {
                        // Run the deactivate callback, then refresh the
                        // dialog's chip list + accordion so the
                        // deactivated tokens / properties disappear
                        // in-place.
                        DeactivateAutoSizeCallback?.Invoke();
                        RefreshExpressionIndicators();
                        IReadOnlyList<ExpressionPickerDialog.PropertyEntry> newDoc = Array.Empty<ExpressionPickerDialog.PropertyEntry>();
                        IReadOnlyList<ExpressionPickerDialog.PropertyEntry> newInv = Array.Empty<ExpressionPickerDialog.PropertyEntry>();
                        ExpressionPickerSource?.Invoke(out newDoc, out newInv);
                        m_expressionPickerDialog?.RefreshContent(newDoc, newInv);
                    }
                    catch (Exception ex) { PropertyToolsLog.Write(nameof(PropertyPanelControl), "AutoSize deactivate in expression picker failed.", ex); }
                });

            // Clears the field only if it still refers to this dialog, so closing an older picker
            // after a newer one opened does not lose the newer one.
            dialog.FormClosed += (_, __) =>
            {
                if (ReferenceEquals(m_expressionPickerDialog, dialog))
                {
                    m_expressionPickerDialog = null;
                }
            };

            m_expressionPickerDialog = dialog;

            // Positions the dialog against the panel's client area in screen coordinates.
            Rectangle panelHostScreenRectangle = RectangleToScreen(ClientRectangle);
            dialog.PositionRelativeToPanel(panelHostScreenRectangle);

            // Owner preference is the Inventor main window from InventorMainWindowProbe, then the
            // form hosting this control, then no owner. A probe that throws is logged and treated
            // as returning no window.
            IWin32Window? owner = null;
            try
            {
                owner = InventorMainWindowProbe?.Invoke();
            }
            catch (Exception ex)
            {
                PropertyToolsLog.Write(nameof(PropertyPanelControl), "InventorMainWindowProbe failed.", ex);
            }

            if (owner is not null)
            {
                dialog.Show(owner);
            }
            else
            {
                Form? nativeOwner = FindForm();
                if (nativeOwner is not null)
                {
                    dialog.Show(nativeOwner);
                }
                else
                {
                    dialog.Show();
                }
            }
        }

        /// <summary>
        /// Clears the field before closing, so the FormClosed handler sees a different reference
        /// and leaves the field alone, and a reentrant call finds nothing to close. Exceptions from
        /// Close are logged, not rethrown.
        /// </summary>
        internal void CloseExpressionPickerDialog()
        {
            ExpressionPickerDialog? dialog = m_expressionPickerDialog;
            m_expressionPickerDialog = null;
            if (dialog is not null && !dialog.IsDisposed)
            {
                try
                {
                    dialog.Close();
                }
                catch (Exception ex)
                {
                    PropertyToolsLog.Write(nameof(PropertyPanelControl), "Closing expression picker dialog failed.", ex);
                }
            }
        }

        /// <summary>
        /// Inserts "&lt;propertyName&gt;" at the caret of the row's text box, replacing any
        /// selection and leaving the caret after the token; "Width" becomes "&lt;Width&gt;". When
        /// there is no live text box, the combo is used instead. Tree-dropdown rows and blank names
        /// get nothing.
        /// </summary>
        private void InsertExpressionTokenIntoRow(ConfiguredPropertyRow row, string propertyName)
        {
            if (row is null || string.IsNullOrWhiteSpace(propertyName))
            {
                return;
            }

            string token = "<" + propertyName + ">";

            if (row.TextBox is not null && !row.TextBox.IsDisposed)
            {
                row.TextBox.Focus();
                (string newText, int newSelStart) = InsertToken(
                    row.TextBox.Text,
                    row.TextBox.SelectionStart,
                    row.TextBox.SelectionLength,
                    token,
                    isExpressionRow: row.IsExpressionEditMode);
                // Setting Text resets the selection, so the caret is restored afterwards from the
                // computed index.
                row.TextBox.Text = newText;
                row.TextBox.SelectionStart = newSelStart;
                row.TextBox.SelectionLength = 0;
                return;
            }

            if (row.ComboBox is not null && !row.ComboBox.IsDisposed)
            {
                row.ComboBox.Focus();
                (string newText, int newSelStart) = InsertToken(
                    row.ComboBox.Text,
                    row.ComboBox.SelectionStart,
                    row.ComboBox.SelectionLength,
                    token,
                    isExpressionRow: row.IsExpressionEditMode);
                row.ComboBox.Text = newText;
                row.ComboBox.SelectionStart = newSelStart;
                row.ComboBox.SelectionLength = 0;
            }
        }

        // Pure-text helper for the splice + clamp + normalize behavior.
        // Returns the new text and caret index.
        private static (string NewText, int NewSelStart) InsertToken(
            string? currentText,
            int selectionStart,
            int selectionLength,
            string token,
            bool isExpressionRow)
        {
            // Splices the token over the selection, clamping out-of-range indices. "=A+" with the
            // caret at 3 and "<W>" gives "=A+<W>" with the caret at 6. On expression rows the
            // result is normalized and the caret shifted by the length change: "==A" at 3 gives
            // "=A<W>" at 5, and "A" at 0 gives "=<W>A" at 4.
            string text = currentText ?? string.Empty;
            int safeStart = Math.Clamp(selectionStart, 0, text.Length);
            // The length is clamped against what remains after the start, so Remove never runs
            // past the end.
            int safeLength = Math.Clamp(selectionLength, 0, text.Length - safeStart);

            string replaced = text.Remove(safeStart, safeLength).Insert(safeStart, token);
            int caret = safeStart + token.Length;

            if (isExpressionRow)
            {
                string normalized = NormalizeExpressionLeadingEquals(replaced);
                caret += normalized.Length - replaced.Length;
                replaced = normalized;
            }
            // The final clamp keeps the caret inside the new text.
            return (replaced, Math.Clamp(caret, 0, replaced.Length));
        }

        /// <summary>
        /// Hover flags the row and rethemes its expression badge. The row's Property is assumed
        /// non-null here.
        /// </summary>
        private void ExpressionIndicator_MouseEnter(object? sender, EventArgs e)
        {
            if (TryGetConfiguredPropertyRow(sender as Control, out ConfiguredPropertyRow? row))
            {
                row.ExpressionIndicatorHovered = true;
                ApplyExpressionIndicatorTheme(row.ExpressionIndicator, row.Property!.IsReadOnly, hovered: true);
            }
        }

        /// <summary>
        /// Reverses the hover state and reapplies the non-hovered badge theme.
        /// </summary>
        private void ExpressionIndicator_MouseLeave(object? sender, EventArgs e)
        {
            if (TryGetConfiguredPropertyRow(sender as Control, out ConfiguredPropertyRow? row))
            {
                row.ExpressionIndicatorHovered = false;
                ApplyExpressionIndicatorTheme(row.ExpressionIndicator, row.Property!.IsReadOnly, hovered: false);
            }
        }
    }
}
