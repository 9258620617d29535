/*
 * Handles the property panel's events and keeps the Apply button, the scope selector, the row
 * highlights and the file menu in step with what the user edits. Editor, Escape and
 * expression-indicator events first find the ConfiguredPropertyRow that owns the sending control.
 * They then update the sets of touched property ids and finish with UpdateApplyState, which
 * recomputes m_canApply and restyles the Apply button. Code that writes to editors wraps those
 * writes in m_isLoading so that EditorValueChanged and the scope handlers ignore them. Apply, the
 * Enter shortcut and the editor apply shortcut all pass through TryApplyWithComplianceCheck before
 * ApplyRequested is raised. Mandatory-field highlighting combines a panel-wide
 * m_mandatoryAccentActive flag with per-row active and pending flags, which later edits move
 * between.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PropertyTools.Configuration;
using PropertyTools.Utilities;

namespace PropertyTools.UI
{
    internal sealed partial class PropertyPanelControl : UserControl
    {
        /// <summary>
        /// Switches a row between its base editor and an expression editor, and keeps at most one
        /// row in expression mode across the panel.
        /// </summary>
        private void ExpressionIndicator_Click(object? sender, EventArgs e)
        {
            // The row is found from the clicked control. A click on a control that maps to no row
            // does nothing.
            if (!TryGetConfiguredPropertyRow(sender as Control, out ConfiguredPropertyRow? row) || row == null)
            {
                return;
            }

            // Only a property with expression text can enter expression mode. A null, empty or
            // whitespace-only expression makes the click do nothing.
            if (string.IsNullOrWhiteSpace(row.Property.ExpressionText))
            {
                return;
            }

            // Toggle: clicking the indicator again collapses the expression editor back
            // to the base editor.
            if (row.IsExpressionEditMode)
            {
                // A second click on the indicator of a row already in expression mode leaves that
                // mode, refreshes the tooltip and Apply state, and does not open the picker.
                ExitExpressionEditMode(row);
                UpdateConfiguredPropertyRowTooltip(row);
                UpdateApplyState();
                return;
            }

            // The editor text is committed to the property before the mode flag is set. Text typed
            // into the base editor therefore survives when the editor starts showing the
            // expression.
            CommitEditorTextToProperty(row);
            row.IsExpressionEditMode = true;
            // Every other row is committed and taken out of expression mode. That is how the
            // one-row-at-a-time rule is kept when the user switches between indicators.
            foreach (ConfiguredPropertyRow otherRow in m_configuredPropertyRows)
            {
                if (!object.ReferenceEquals(otherRow, row))
                {
                    CommitEditorTextToProperty(otherRow);
                    ExitExpressionEditMode(otherRow);
                    UpdateConfiguredPropertyRowTooltip(otherRow);
                }
            }

            // The picker dialog opens last, after the row already shows its expression and the
            // Apply state reflects the new mode.
            ShowExpressionInRowEditor(row);
            UpdateConfiguredPropertyRowTooltip(row);
            UpdateApplyState();
            OpenExpressionPickerDialog(row);
        }

        /// <summary>
        /// Styles the Apply button as pending or idle. It returns early while the pending font has
        /// not been created, so calls made before then leave the button as it is.
        /// </summary>
        private void UpdateApplyButtonAppearance()
        {
            if (m_applyButtonPendingFont == null)
            {
                return;
            }

            // Mandatory accent is a visual-only override: it highlights the Apply
            // button the same way as a pending apply.
            bool highlightApply = m_canApply || m_mandatoryAccentActive;

            // When not highlighted, the button uses the panel's own font and the read-only text
            // colour, and its hover colour equals its normal background, so hovering shows no
            // change.
            m_applyButton.Font = highlightApply ? m_applyButtonPendingFont : Font;
            m_applyButton.ForeColor = highlightApply ? m_currentColors.ButtonForeground : m_currentColors.ReadOnlyTextBoxForeground;
            m_applyButton.FlatAppearance.MouseOverBackColor = highlightApply ? m_currentColors.ButtonHoverBackground : m_currentColors.ButtonBackground;
            // Only a highlighted button can be reached with the Tab key.
            m_applyButton.TabStop = highlightApply;
            // Images and positions are refreshed after the font and colours change, because the
            // button's font may have just switched.
            UpdateButtonImages();
            UpdateButtonPositions();
        }

        /// <summary>
        /// Picks the Apply button's text, accessible description and tooltip. The mandatory accent
        /// takes priority over read-only: when both hold, the text asks the user to check the
        /// highlighted fields.
        /// </summary>
        private void UpdateApplyButtonText()
        {
            bool isReadOnly = m_loadedValues.IsReadOnly;
            if (m_mandatoryAccentActive)
            {
                m_applyButton.Text = "Apply (check highlighted fields)";
                m_applyButton.AccessibleDescription = "Mandatory fields are empty. Fill highlighted fields and apply again.";
                m_toolTip?.SetToolTip(m_applyButton, "One or more mandatory fields must be filled before applying.");
                // Each branch changes the button's text length, so each one recomputes the button
                // positions before it returns.
                UpdateButtonPositions();
                return;
            }
            if (isReadOnly)
            {
                m_applyButton.Text = "Apply (Readonly)";
                m_applyButton.AccessibleDescription = "File is read-only. Check out to edit.";
                m_toolTip?.SetToolTip(m_applyButton, "File is read-only. Check out to edit.");
                UpdateButtonPositions();
                return;
            }

            // In the normal state the tooltip is cleared by setting empty text.
            m_applyButton.Text = "Apply";
            m_applyButton.AccessibleDescription = "Writes the edited properties to the current Inventor target when pending changes exist.";
            m_toolTip?.SetToolTip(m_applyButton, string.Empty);
            UpdateButtonPositions();
        }

        /// <summary>
        /// Ends expression editing before raising UpdateRequested, which leaves the reload itself
        /// to the event's subscribers.
        /// </summary>
        private void UpdateButton_Click(object? sender, EventArgs e)
        {
            ExitExpressionEditMode();
            UpdateRequested?.Invoke(this, EventArgs.Empty);
        }

        private void ApplyButton_Click(object? sender, EventArgs e)
        {
            // m_canApply is not checked here. ApplyPendingChanges runs the compliance check itself
            // and may still refuse.
            ApplyPendingChanges();
        }

        /// <summary>
        /// Draws the refresh glyph by hand. Its colour comes from four fixed RGB values chosen by
        /// the button's enabled state and by whether the dark palette is active.
        /// </summary>
        private void MassUpdateButton_Paint(object? sender, PaintEventArgs e)
        {
            if (sender is not Button button)
            {
                return;
            }

            bool isDarkTheme = IsDarkThemePalette();
            Color glyphColor = button.Enabled
                ? (isDarkTheme ? Color.FromArgb(236, 240, 246) : Color.FromArgb(60, 60, 60))
                : (isDarkTheme ? Color.FromArgb(178, 186, 198) : Color.FromArgb(150, 150, 150));

            // The glyph is centred on one line across the whole client rectangle, so it stays
            // centred when the button is resized.
            TextRenderer.DrawText(
                e.Graphics,
                "⟳",
                button.Font,
                button.ClientRectangle,
                glyphColor,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine);
        }

        private void UpdateMassButton_Click(object? sender, EventArgs e)
        {
            // Only raises UpdateMassRequested. The work belongs to whoever subscribes, and nothing
            // is raised if no one does.
            UpdateMassRequested?.Invoke(this, EventArgs.Empty);
        }

        private void EditorApplyShortcutRequested(object? sender, EventArgs e)
        {
            // The bool result, which tells whether the apply went ahead, is discarded here.
            TryApplyFromShortcut();
        }

        /// <summary>
        /// Handles Escape from an editor. The row is found by comparing the sender with each of the
        /// row's five possible editors, and the first match wins.
        /// </summary>
        private void EditorEscapeRequested(object? sender, EventArgs e)
        {
            Control? editor = sender as Control;
            ConfiguredPropertyRow? row = null;
            foreach (ConfiguredPropertyRow candidate in m_configuredPropertyRows)
            {
                if (editor == candidate.TextBox || editor == candidate.ComboBox || editor == candidate.TreeDropDown
                    || editor == candidate.MaterialLibraryComboBox || editor == candidate.MaterialComboBox)
                {
                    row = candidate;
                    break;
                }
            }

            // A sender that belongs to no row, including one that is not a Control, leaves
            // everything as it is, and the Apply state is not recomputed.
            if (row == null)
            {
                return;
            }

            // Two-step escape: first escape collapses the expression editor back to
            // the base editor (text preserved). A second escape on a plain editor
            // restores the loaded value and clears the pending-change marker.
            if (row.IsExpressionEditMode)
            {
                // First Escape in expression mode: the row only returns to its base editor. The
                // touched set is left alone, so the row's pending change remains.
                ExitExpressionEditMode(row);
                UpdateConfiguredPropertyRowTooltip(row);
            }
            else if (row.MaterialLibraryComboBox != null && row.MaterialComboBox != null)
            {
                (string libraryName, string materialName) = SplitMaterialSelectorValue(row.Property.TextValue);
                // The stored value holds both library and material. It is split so that the
                // library combo is set first and the material list is rebuilt for that library
                // before the material name is chosen. m_isLoading is raised so these writes are
                // not seen as user edits, and finally lowers it even if a setter throws.
                m_isLoading = true;
                try
                {
                    SetComboText(row.MaterialLibraryComboBox, libraryName, false);
                    ResetComboItems(row.MaterialComboBox, GetMaterialNamesForLibrary(libraryName));
                    SetComboText(row.MaterialComboBox, materialName, false);
                }
                finally
                {
                    m_isLoading = false;
                }
                // Removing the id from the touched set means later compliance passes no longer
                // treat this row as edited.
                m_touchedConfiguredPropertyIds.Remove(row.Property.Id);
            }
            else
            {
                // A null stored value is restored as empty text.
                string text = row.Property.TextValue ?? string.Empty;
                // The same loading guard keeps the restored text from marking the row as touched
                // again through EditorValueChanged.
                m_isLoading = true;
                try
                {
                    // The text box is written only when its text differs from the stored value,
                    // which avoids raising a change for identical text.
                    if (row.TextBox != null && row.TextBox.Text != text)
                    {
                        row.TextBox.Text = text;
                    }
                    else if (row.ComboBox != null)
                    {
                        SetComboText(row.ComboBox, text, true);
                    }
                    else if (row.TreeDropDown != null)
                    {
                        row.TreeDropDown.SelectedValue = text;
                    }
                }
                finally
                {
                    m_isLoading = false;
                }
                m_touchedConfiguredPropertyIds.Remove(row.Property.Id);
            }

            // Runs for every row that was found, including the expression-mode exit, so the Apply
            // button always matches the restored state.
            UpdateApplyState();
        }

        /// <summary>
        /// Returns false when the compliance check fails. On success ApplyPendingChanges repeats
        /// the same check before it raises ApplyRequested.
        /// </summary>
        private bool TryApplyFromShortcut()
        {
            if (!TryApplyWithComplianceCheck())
            {
                return false;
            }
            ApplyPendingChanges();
            return true;
        }

        /// <summary>
        /// Handles Esc for the focused editor. A dropped-down combo closes its
        /// popup; a shown tree dropdown closes; any other state delegates to the row's
        /// escape logic (returns to loaded value / exits expression mode). Returns
        /// false only when no editor in the properties panel is focused.
        /// </summary>
        internal bool TryEscapeActiveEditor()
        {
            ConfiguredPropertyRow? focusedRow = null;
            Control? focusedEditor = null;
            // The first row with a focused editor wins. Within a row the editors are checked in a
            // fixed order and only one is taken.
            foreach (ConfiguredPropertyRow candidate in m_configuredPropertyRows)
            {
                if (candidate.TextBox?.Focused == true)
                {
                    focusedEditor = candidate.TextBox;
                    focusedRow = candidate;
                }
                else if (candidate.ComboBox?.Focused == true)
                {
                    focusedEditor = candidate.ComboBox;
                    focusedRow = candidate;
                }
                else if (candidate.TreeDropDown?.Focused == true)
                {
                    focusedEditor = candidate.TreeDropDown;
                    focusedRow = candidate;
                }
                else if (candidate.MaterialLibraryComboBox?.Focused == true)
                {
                    focusedEditor = candidate.MaterialLibraryComboBox;
                    focusedRow = candidate;
                }
                else if (candidate.MaterialComboBox?.Focused == true)
                {
                    focusedEditor = candidate.MaterialComboBox;
                    focusedRow = candidate;
                }

                if (focusedRow != null)
                {
                    break;
                }
            }

            if (focusedRow == null)
            {
                DebugLog("TryEscapeActiveEditor: no focused editor row found");
                return false;
            }

            // An open combo popup takes priority: this Escape only closes the popup and leaves the
            // value unchanged.
            if (focusedEditor is ApplyShortcutComboBox comboEditor && comboEditor.DroppedDown)
            {
                DebugLog($"TryEscapeActiveEditor: closing open combo dropdown for property id={focusedRow.Property.Id}");
                comboEditor.DroppedDown = false;
                return true;
            }

            // When CloseDropDownIfOpen reports true, handling ends here and the row's value stays
            // untouched.
            if (focusedRow.TreeDropDown?.CloseDropDownIfOpen() == true)
            {
                DebugLog($"TryEscapeActiveEditor: closing open tree dropdown for property id={focusedRow.Property.Id}");
                return true;
            }

            DebugLog($"TryEscapeActiveEditor: restoring row for property id={focusedRow.Property.Id}, exprMode={focusedRow.IsExpressionEditMode}");
            // Hands off to the editor-level Escape handler with the focused editor as sender. That
            // handler finds the same row again through the editor match.
            EditorEscapeRequested(focusedEditor, EventArgs.Empty);
            return true;
        }

        private void ApplyPendingChanges()
        {
            // The current apply and accent flags are logged before the check, so a refused apply
            // can be traced.
            PropertyToolsLog.Write("PropertyPanelControl", $"ApplyPendingChanges: m_canApply={m_canApply}, mandatoryAccent={m_mandatoryAccentActive}");
            if (!TryApplyWithComplianceCheck())
            {
                return;
            }
            // ApplyRequested is raised only after the check passes. m_canApply itself is never
            // consulted on this path.
            ApplyRequested?.Invoke(this, EventArgs.Empty);
        }

        private void UpdateApplyState()
        {
            // A document is writable when it can be edited and is either not read-only or
            // read-only editing is allowed. Example: CanEdit true, IsReadOnly true and
            // m_allowEditingReadOnlyFiles false give false.
            bool documentWritable = m_loadedValues.CanEdit && (!m_loadedValues.IsReadOnly || m_allowEditingReadOnlyFiles);

            // Apply is enabled when edits exist: in configured rows mode the rows are
            // checked for changes; in debug mode the edited description is compared
            // with the loaded one.
            bool hasChanges;
            if (!ShowDebugGroups)
            {
                hasChanges = HasConfiguredPropertyChanges();
            }
            else
            {
                // Debug mode needs both the edit flag and a real difference from the loaded text.
                // Typing and then restoring the original description compares equal, so it counts
                // as no change.
                hasChanges = m_hasUserEditedValues
                    && !string.Equals(m_loadedValues.Description ?? string.Empty, m_descriptionTextBox?.Text ?? string.Empty, StringComparison.Ordinal);
            }

            // Both conditions must hold. Changes on a read-only target, or a writable target with
            // no changes, leave Apply unhighlighted.
            m_canApply = documentWritable && hasChanges;
            UpdateApplyButtonAppearance();
        }

        /// <summary>
        /// Enter on a check box is marked handled and its key press suppressed so no later handling
        /// sees it, and then the apply shortcut runs.
        /// </summary>
        private void CheckBox_KeyDown(object? sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Enter)
            {
                return;
            }

            e.Handled = true;
            e.SuppressKeyPress = true;
            TryApplyFromShortcut();
        }

        /// <summary>
        /// The hover flags are read by UpdateButtonImages when it picks images. Each enter and
        /// leave pair sets or clears its flag and then redraws.
        /// </summary>
        private void UpdateButton_MouseEnter(object? sender, EventArgs e)
        {
            m_isUpdateButtonHovered = true;
            UpdateButtonImages();
        }

        private void UpdateButton_MouseLeave(object? sender, EventArgs e)
        {
            m_isUpdateButtonHovered = false;
            UpdateButtonImages();
        }

        private void MenuButton_MouseEnter(object? sender, EventArgs e)
        {
            m_isMenuButtonHovered = true;
            UpdateButtonImages();
        }

        private void MenuButton_MouseLeave(object? sender, EventArgs e)
        {
            m_isMenuButtonHovered = false;
            UpdateButtonImages();
        }

        /// <summary>
        /// Flips the group's expanded flag, lays the panel out again, and sets a tooltip that
        /// describes the next click using the group's header text.
        /// </summary>
        private void Group1ToggleButton_Click(object? sender, EventArgs e)
        {
            m_group1Expanded = !m_group1Expanded;
            UpdateGroupLayout();
            SetToolTip(m_group1ToggleButton, m_group1Expanded
                ? $"Collapse {m_group1HeaderLabel.Text} property group"
                : $"Expand {m_group1HeaderLabel.Text} property group");
        }

        /// <summary>
        /// Same flow as the first group, with its own flag, button and header label.
        /// </summary>
        private void Group2ToggleButton_Click(object? sender, EventArgs e)
        {
            m_group2Expanded = !m_group2Expanded;
            UpdateGroupLayout();
            SetToolTip(m_group2ToggleButton, m_group2Expanded
                ? $"Collapse {m_group2HeaderLabel.Text} property group"
                : $"Expand {m_group2HeaderLabel.Text} property group");
        }

        /// <summary>
        /// Configured group buttons carry their group index in Tag.
        /// </summary>
        private void ConfiguredGroupToggleButton_Click(object? sender, EventArgs e)
        {
            if (sender is not Button button)
            {
                return;
            }

            // A Tag that is not an int, or an index past the list of expanded states, is ignored.
            if (button.Tag is not int buttonIndex || buttonIndex >= m_configuredGroupExpandedStates.Count)
            {
                return;
            }

            // The state flip and relayout are bracketed by BeginPanelUpdate and EndPanelUpdate,
            // and finally makes sure EndPanelUpdate runs even if the layout throws.
            BeginPanelUpdate();
            try
            {
                m_configuredGroupExpandedStates[buttonIndex] = !m_configuredGroupExpandedStates[buttonIndex];
                ApplyConfiguredGroupStates();
                UpdateLabelResizeHandleBounds();

                // The group-row list is bounds-checked on its own. When it is shorter, the state
                // still flips but the tooltip keeps its old text.
                if (buttonIndex < m_configuredGroupRows.Count)
                {
                    ConfiguredGroupRow row = m_configuredGroupRows[buttonIndex];
                    SetToolTip(button, m_configuredGroupExpandedStates[buttonIndex]
                        ? $"Collapse {row.HeaderLabel.Text} property group"
                        : $"Expand {row.HeaderLabel.Text} property group");
                }
            }
            finally
            {
                EndPanelUpdate();
            }
        }

        /// <summary>
        /// Hovering redraws the group button with its current expanded state and the hover flag
        /// set. Leaving redraws it with the flag cleared.
        /// </summary>
        private void ConfiguredGroupToggleButton_MouseEnter(object? sender, EventArgs e)
        {
            if (sender is not Button button)
            {
                return;
            }

            if (button.Tag is int buttonIndex && buttonIndex < m_configuredGroupExpandedStates.Count)
            {
                RefreshGroupButtonImage(button, m_configuredGroupExpandedStates[buttonIndex], true);
            }
        }

        private void ConfiguredGroupToggleButton_MouseLeave(object? sender, EventArgs e)
        {
            if (sender is not Button button)
            {
                return;
            }

            if (button.Tag is int buttonIndex && buttonIndex < m_configuredGroupExpandedStates.Count)
            {
                RefreshGroupButtonImage(button, m_configuredGroupExpandedStates[buttonIndex], false);
            }
        }

        /// <summary>
        /// Pill toggle: index 0 means the active document, and any other index means the selected
        /// component occurrence.
        /// </summary>
        private void ScopeToggle_SelectedScopeChanged(object? sender, EventArgs e)
        {
            // Skipped while loading, and while SyncScopeControls is writing to the controls,
            // because those writes raise this event again.
            if (m_isLoading || m_syncingScopeControls)
            {
                return;
            }

            m_selectedScope = m_scopeToggle.SelectedIndex == 0
                ? PropertyEditScope.ActiveDocument
                : PropertyEditScope.SelectedComponentOccurrence;
            SyncScopeControls();
            ScopeChanged?.Invoke(this, EventArgs.Empty);
        }

        private void ScopeRadioButton_CheckedChanged(object? sender, EventArgs e)
        {
            if (m_isLoading || m_syncingScopeControls)
            {
                return;
            }

            // The scope is read only from the active-document radio button, so an event from
            // either button gives the same result.
            m_selectedScope = m_activeDocumentRadioButton.Checked
                ? PropertyEditScope.ActiveDocument
                : PropertyEditScope.SelectedComponentOccurrence;
            SyncScopeControls();
            ScopeChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Sets the scope from code and updates both kinds of scope control. ScopeChanged is raised
        /// only when asked for and never while loading.
        /// </summary>
        private void SetSelectedScope(PropertyEditScope scope, bool raiseEvent)
        {
            m_selectedScope = scope;
            SyncScopeControls();

            if (raiseEvent && !m_isLoading)
            {
                ScopeChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Mirrors m_selectedScope into the pill and the radio buttons. The flag blocks re-entry,
        /// because setting Checked or the toggle index raises the handlers above, and those
        /// handlers return while the flag is set.
        /// </summary>
        private void SyncScopeControls()
        {
            if (m_syncingScopeControls)
            {
                return;
            }

            m_syncingScopeControls = true;
            try
            {
                bool isActiveDocument = m_selectedScope == PropertyEditScope.ActiveDocument;
                if (m_scopeToggle != null)
                {
                    m_scopeToggle.SetSelectedIndex(isActiveDocument ? 0 : 1, false);
                }
                if (m_activeDocumentRadioButton != null)
                {
                    m_activeDocumentRadioButton.Checked = isActiveDocument;
                }
                if (m_selectedComponentRadioButton != null)
                {
                    m_selectedComponentRadioButton.Checked = !isActiveDocument;
                }
            }
            finally
            {
                // Reset in finally so that an exception from a control setter cannot leave the
                // scope handlers muted for good.
                m_syncingScopeControls = false;
            }
        }

        /// <summary>
        /// Shows either the pill or the two radio buttons, never both. Without a pill control the
        /// method returns at once, and the radio buttons keep their current visibility.
        /// </summary>
        private void UpdateScopeControlVisibility()
        {
            if (m_scopeToggle == null)
            {
                return;
            }

            m_scopeToggle.Visible = m_useScopePill;
            if (m_activeDocumentRadioButton != null)
            {
                m_activeDocumentRadioButton.Visible = !m_useScopePill;
            }
            if (m_selectedComponentRadioButton != null)
            {
                m_selectedComponentRadioButton.Visible = !m_useScopePill;
            }
        }

        /// <summary>
        /// Change handler shared by all editors. It records what was touched, updates row
        /// highlights and recomputes the Apply state.
        /// </summary>
        private void EditorValueChanged(object? sender, EventArgs e)
        {
            // Writes made during loading are ignored, so only user input marks values as edited.
            if (m_isLoading)
            {
                return;
            }

            m_hasUserEditedValues = true;
            // Yes/no check boxes carry their property id in Tag and are tracked in their own set,
            // apart from the configured rows.
            if (sender is CheckBox checkBox && checkBox.Tag is int touchedPropertyId)
            {
                m_touchedDefinedYesNoPropertyIds.Add(touchedPropertyId);
            }
            else if (sender is Control editor)
            {
                // Track which configured property was edited.
                foreach (ConfiguredPropertyRow row in m_configuredPropertyRows)
                {
                    if (editor == row.TextBox || editor == row.ComboBox || editor == row.TreeDropDown
                        || editor == row.MaterialLibraryComboBox || editor == row.MaterialComboBox)
                    {
                        m_touchedConfiguredPropertyIds.Add(row.Property.Id);
                        // Refresh the type conflict indicator from the typed text.
                        ConfiguredPropertyRow capturedRow = row;
                        // Only a text box passes its typed text. Every other editor passes null to
                        // the type conflict check.
                        UpdateTypeConflictIndicator(capturedRow, editor is TextBox tb ? tb.Text : null);
                        // A tree dropdown edit clears the "not in list" styling of the row's combo.
                        if (editor is CategorizedTreeDropDown)
                        {
                            RemoveNotInListStylingCombo(row.ComboBox, row.Property.ListOnly);
                        }
                        // Depending on whether the row is now empty, this may turn a highlighted
                        // row into a pending one, or a pending row back into a highlighted one.
                        TryTransitionCompliantRow(row);
                        break;
                    }
                }
            }

            // If no rows are mandatory-accent anymore, drop the panel-level flag.
            if (m_mandatoryAccentActive)
            {
                bool anyAccent = false;
                foreach (ConfiguredPropertyRow row in m_configuredPropertyRows)
                {
                    if (row.MandatoryAccentActive)
                    {
                        anyAccent = true;
                        break;
                    }
                }
                if (!anyAccent)
                {
                    m_mandatoryAccentActive = false;
                    UpdateApplyButtonAppearance();
                }
            }

            // Linked rows, the tooltip and the Apply state are refreshed for every user edit,
            // check boxes included. A sender that is not a Control is passed as null.
            RefreshLinkedListRowsFromEditors(sender as Control);
            UpdateConfiguredPropertyTooltipForEditor(sender as Control);
            UpdateApplyState();
        }

        private void CopyFileNameMenuItem_Click(object? sender, EventArgs e)
        {
            // Nothing is copied when no file name is loaded.
            if (string.IsNullOrWhiteSpace(m_loadedValues.TargetFileName))
            {
                return;
            }

            Clipboard.SetText(m_loadedValues.TargetFileName);
        }

        private void CopyFilePathOnlyMenuItem_Click(object? sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(m_loadedValues.TargetFilePath))
            {
                return;
            }

            // Copies only the folder part of the path. Example: C:\Work\part.dat gives C:\Work. A
            // root path gives no directory, so nothing is copied.
            string? directory = Path.GetDirectoryName(m_loadedValues.TargetFilePath);
            if (!string.IsNullOrWhiteSpace(directory))
            {
                Clipboard.SetText(directory);
            }
        }

        private void CopyFilePathMenuItem_Click(object? sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(m_loadedValues.TargetFilePath))
            {
                return;
            }

            Clipboard.SetText(m_loadedValues.TargetFilePath);
        }

        private void OpenInExplorerMenuItem_Click(object? sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(m_loadedValues.TargetFilePath))
            {
                return;
            }

            // The file must exist at the time of the click, even though the menu entry was enabled
            // when the menu opened.
            if (!File.Exists(m_loadedValues.TargetFilePath))
            {
                return;
            }

            // Explorer's /select switch opens the folder with the file selected. The path is
            // wrapped in quotes so that spaces in it survive.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = "explorer.exe",
                Arguments = "/select,\"" + m_loadedValues.TargetFilePath + "\"",
                UseShellExecute = true,
            });
        }

        private void MenuButton_Click(object? sender, EventArgs e)
        {
            if (m_menuButton != null)
            {
                // The menu opens at the button's lower-right corner, given in the button's own
                // coordinates.
                m_menuContextMenu.Show(m_menuButton, m_menuButton.Width, m_menuButton.Height);
            }
        }

        private void TargetFileLabel_MouseHover(object? sender, EventArgs e)
        {
            // Shows the label's existing tooltip text two pixels below the label for 5000 ms.
            // Without tooltip text nothing is shown.
            string tooltipText = m_toolTip?.GetToolTip(m_targetFileLabel) ?? string.Empty;
            if (string.IsNullOrEmpty(tooltipText) || m_targetFileLabel == null)
            {
                return;
            }

            // Converting to screen and back to client yields (0, Height + 2) in the label's own
            // coordinates, which Show expects.
            Point screenLocation = m_targetFileLabel.PointToScreen(new Point(0, m_targetFileLabel.Height + 2));
            m_toolTip.Show(tooltipText, m_targetFileLabel, m_targetFileLabel.PointToClient(screenLocation), 5000);
        }

        private void TargetFileLabel_MouseLeave(object? sender, EventArgs e)
        {
            m_toolTip?.Hide(m_targetFileLabel);
        }

        /// <summary>
        /// Each entry needs a loaded document and the matching name or path. Open in Explorer also
        /// needs the file to exist on disk when this runs.
        /// </summary>
        private void UpdateTargetFileMenuState()
        {
            bool hasDocument = m_loadedValues.HasDocument;
            bool hasFileName = !string.IsNullOrWhiteSpace(m_loadedValues.TargetFileName);
            bool hasFilePath = !string.IsNullOrWhiteSpace(m_loadedValues.TargetFilePath);

            if (m_copyFileNameMenuItem != null)
            {
                m_copyFileNameMenuItem.Enabled = hasDocument && hasFileName;
            }

            if (m_copyFilePathOnlyMenuItem != null)
            {
                m_copyFilePathOnlyMenuItem.Enabled = hasDocument && hasFilePath;
            }

            if (m_copyFilePathMenuItem != null)
            {
                m_copyFilePathMenuItem.Enabled = hasDocument && hasFilePath;
            }

            if (m_openInExplorerMenuItem != null)
            {
                m_openInExplorerMenuItem.Enabled = hasDocument && hasFilePath && File.Exists(m_loadedValues.TargetFilePath);
            }
        }

        private void PropertiesCopyMenuItem_Click(object? sender, EventArgs e)
        {
            PropertiesCopyRequested?.Invoke(this, EventArgs.Empty);
        }

        private void PropertiesPasteMenuItem_Click(object? sender, EventArgs e)
        {
            PropertiesPasteRequested?.Invoke(this, EventArgs.Empty);
        }

        private void OpenIPropertiesMenuItem_Click(object? sender, EventArgs e)
        {
            OpenIPropertiesRequested?.Invoke(this, EventArgs.Empty);
        }

        private void TargetFileContextMenu_Opening(object? sender, CancelEventArgs e)
        {
            // Runs every time the menu opens, so the entries reflect that moment. A probe that is
            // not set counts as false.
            bool canCopyProperties = CanCopyPropertiesProbe?.Invoke() ?? false;
            bool hasPropertiesCache = HasPropertiesCacheProbe?.Invoke() ?? false;
            // A null multi-select list means a single target, which is the only case in which the
            // properties dialog entry is enabled.
            bool isSingleOccurrenceSelected = m_multiSelectFileNames == null;
            bool hasDocument = m_loadedValues.HasDocument;

            // Keep the per-file copy/open entries in sync with the currently loaded
            // target.
            UpdateTargetFileMenuState();

            if (m_propertiesCopyMenuItem != null)
            {
                m_propertiesCopyMenuItem.Enabled = hasDocument && canCopyProperties;
            }
            if (m_propertiesPasteMenuItem != null)
            {
                // Paste is hidden, not just disabled, when nothing is cached. When something is
                // cached it stays visible but needs a document to be enabled.
                m_propertiesPasteMenuItem.Visible = hasPropertiesCache;
                m_propertiesPasteMenuItem.Enabled = hasDocument && hasPropertiesCache;
            }
            if (m_openIPropertiesMenuItem != null)
            {
                m_openIPropertiesMenuItem.Enabled = isSingleOccurrenceSelected && hasDocument;
            }
        }

        // True if any mandatory (non yes/no) property has an empty editor value.
        private bool HasEmptyMandatoryProperties()
        {
            // Stops at the first empty mandatory row and logs its name. Yes/no properties are
            // never treated as empty, and values outside their list are not checked here.
            foreach (ConfiguredPropertyRow row in m_configuredPropertyRows)
            {
                PropertyPanelPropertyValue? definition = row.Property;
                if (definition == null)
                {
                    continue;
                }
                if (definition.IsMandatory
                    && definition.Type != PropertyPanelPropertyType.YesNo
                    && IsEditorEmptyForRow(row))
                {
                    PropertyToolsLog.Write("PropertyPanelControl",
                        $"HasEmptyMandatory: '{row.Property.Name}' editor is empty (IsMandatory={row.Property.IsMandatory})");
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Uses the same empty-mandatory rule and also treats a value outside its list as
        /// non-compliant. Either one on any row makes the whole panel non-compliant.
        /// </summary>
        private bool HasNonCompliantProperties()
        {
            foreach (ConfiguredPropertyRow row in m_configuredPropertyRows)
            {
                PropertyPanelPropertyValue? definition = row.Property;
                if (definition != null
                    && definition.IsMandatory
                    && definition.Type != PropertyPanelPropertyType.YesNo
                    && IsEditorEmptyForRow(row))
                {
                    return true;
                }

                if (IsValueNotInList(row))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only the first editor present is checked, in the order text box, combo, tree dropdown,
        /// library combo, material combo. On a material row the library text therefore decides. A
        /// row without an editor uses its stored value, and whitespace-only text such as three
        /// spaces counts as empty.
        /// </summary>
        private static bool IsEditorEmptyForRow(ConfiguredPropertyRow row)
        {
            if (row.TextBox != null)
            {
                return string.IsNullOrWhiteSpace(row.TextBox.Text);
            }
            if (row.ComboBox != null)
            {
                // `Text` rather than `SelectedItem` so an editable combo holding custom
                // input still counts as non-empty.
                return string.IsNullOrWhiteSpace(row.ComboBox.Text);
            }
            if (row.TreeDropDown != null)
            {
                return string.IsNullOrWhiteSpace(row.TreeDropDown.SelectedValue);
            }
            if (row.MaterialLibraryComboBox != null)
            {
                return string.IsNullOrWhiteSpace(row.MaterialLibraryComboBox.Text);
            }
            if (row.MaterialComboBox != null)
            {
                return string.IsNullOrWhiteSpace(row.MaterialComboBox.Text);
            }
            return string.IsNullOrWhiteSpace(row.Property!.TextValue);
        }

        // A highlighted row that now has a value becomes pending while the
        // panel-wide accent is still active (another property is still
        // non-compliant), otherwise its highlight is cleared. A pending row
        // that is emptied again is highlighted once more.
        private void TryTransitionCompliantRow(ConfiguredPropertyRow row)
        {
            // A highlighted row that now holds text leaves the highlighted look, whichever branch
            // runs, and returns without the pending check below.
            if (row.MandatoryAccentActive && !IsEditorEmptyForRow(row))
            {
                if (m_mandatoryAccentActive)
                {
                    row.MandatoryAccentActive = false;
                    row.MandatoryAccentPending = true;
                    ApplyMandatoryAccentToRow(row, false);
                    SetToolTip(row.Label, "Value is valid but not applied — another property is non-compliant.");
                }
                else
                {
                    ApplyMandatoryAccentToRow(row, false);
                    SetToolTip(row.Label, string.Empty);
                }
                return;
            }

            // Only pending rows are highlighted again when emptied. A row that was never
            // highlighted stays plain.
            if (row.MandatoryAccentPending && IsEditorEmptyForRow(row))
            {
                row.MandatoryAccentPending = false;
                row.MandatoryAccentActive = true;
                ApplyMandatoryAccentToRow(row, true);
            }
        }

        /// <summary>
        /// Raises the panel-wide flag before the rows are marked, so later edits go through the
        /// pending transition instead of clearing highlights.
        /// </summary>
        private void ShowMandatoryValidationAccent()
        {
            m_mandatoryAccentActive = true;
            foreach (ConfiguredPropertyRow row in m_configuredPropertyRows)
            {
                bool empty = false;
                PropertyPanelPropertyValue? definition = row.Property;
                if (definition != null && definition.IsMandatory
                    && definition.Type != PropertyPanelPropertyType.YesNo
                    && IsEditorEmptyForRow(row))
                {
                    ApplyMandatoryAccentToRow(row, true);
                    empty = true;
                }

                // A list-only property with a value outside its list is highlighted too.
                if (IsValueNotInList(row))
                {
                    ApplyMandatoryAccentToRow(row, true);
                    empty = true;
                }

                // Touched rows holding a changed value that is otherwise valid are
                // marked pending rather than highlighted — only non-compliant rows
                // above get the Apply-error emphasis.
                if (!empty && m_touchedConfiguredPropertyIds.Contains(row.Property.Id) && HasRowChangedFromLoaded(row))
                {
                    row.MandatoryAccentPending = true;
                    ApplyMandatoryAccentToRow(row, false);
                    SetToolTip(row.Label, "Value is valid but not applied — another property is non-compliant.");
                }
            }
            // The Apply button is restyled once after all rows are marked, so the mandatory accent
            // shows even when nothing can be applied.
            UpdateApplyButtonAppearance();
        }

        /// <summary>
        /// Compares the editor text with the loaded value that has the same property id. Only combo
        /// or text-box text is read. Any other editor leaves the text null, which compares equal to
        /// an empty loaded value.
        /// </summary>
        private bool HasRowChangedFromLoaded(ConfiguredPropertyRow row)
        {
            IReadOnlyList<PropertyPanelPropertyValue>? defined = m_loadedValues.DefinedProperties;
            // Without loaded properties, no row counts as changed.
            if (defined == null)
            {
                return false;
            }

            string? editorText = null;
            if (row.ComboBox != null)
            {
                editorText = row.ComboBox.Text;
            }
            else if (row.TextBox != null)
            {
                editorText = row.TextBox.Text;
            }

            foreach (PropertyPanelPropertyValue loaded in defined)
            {
                if (loaded.Id == row.Property.Id)
                {
                    return !string.Equals(editorText ?? string.Empty, loaded.TextValue ?? string.Empty, StringComparison.Ordinal);
                }
            }

            // When the id is not among the loaded properties, any non-empty editor text counts as
            // a change.
            return editorText != null && editorText.Length > 0;
        }

        /// <summary>
        /// Highlights empty mandatory rows and clears every pending mark. It neither changes the
        /// panel-wide flag nor removes highlights already on other rows.
        /// </summary>
        private void ApplyMandatoryAccentToEmptyRows()
        {
            foreach (ConfiguredPropertyRow row in m_configuredPropertyRows)
            {
                // Pending marks are dropped; only empty mandatory rows are highlighted.
                row.MandatoryAccentPending = false;
                PropertyPanelPropertyValue? definition = row.Property;
                if (definition != null
                    && definition.IsMandatory
                    && definition.Type != PropertyPanelPropertyType.YesNo
                    && IsEditorEmptyForRow(row))
                {
                    ApplyMandatoryAccentToRow(row, true);
                }
            }
        }

        /// <summary>
        /// Clears the panel-wide flag and every pending mark, and removes the look only from rows
        /// still flagged as highlighted. The Apply button's appearance is not refreshed here.
        /// </summary>
        private void ClearMandatoryAccents()
        {
            m_mandatoryAccentActive = false;
            foreach (ConfiguredPropertyRow row in m_configuredPropertyRows)
            {
                row.MandatoryAccentPending = false;
                if (row.MandatoryAccentActive)
                {
                    ApplyMandatoryAccentToRow(row, false);
                }
            }
        }
    }
}
