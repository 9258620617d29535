/*
 * Manages the tooltips of a property panel and how it enters expressions, and provides a copy menu
 * for the mass readout, a panel that controls its own scrollbars and an owner-drawn categorised
 * drop-down. When an editor changes, its row's tooltip text is built from the row's live editor
 * state. The text is set on the label and the editors through a single SetToolTip helper that
 * skips unchanged text. Because the tooltip is owner-drawn, ToolTip_Popup measures its size and
 * ToolTip_Draw renders it, and both treat a line starting with the \x2 character as a bold header.
 * Entering text that begins with "=" in an expression-capable text box switches that row into
 * expression editing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using PropertyTools.Configuration;

namespace PropertyTools.UI;

internal sealed partial class PropertyPanelControl : UserControl
{
    /// <summary>
    /// Finds the row that owns the given editor and refreshes its expression indicator and tooltip.
    /// Rows match on any of eight editor controls, so the mass label, the mass button and both
    /// material combos also count as editors. Only the first matching row is handled, and an editor
    /// that no row owns does nothing.
    /// </summary>
    private void UpdateConfiguredPropertyTooltipForEditor(Control editor)
    {
        if (editor is null)
        {
            return;
        }

        foreach (var row in m_configuredPropertyRows)
        {
            // Skips rows that do not own this editor; once a row matches, the method returns after
            // handling it.
            if (editor != row.TextBox
                && editor != row.ComboBox
                && editor != row.TreeDropDown
                && editor != row.CheckBox
                && editor != row.MassValueLabel
                && editor != row.MassUpdateButton
                && editor != row.MaterialLibraryComboBox
                && editor != row.MaterialComboBox)
            {
                continue;
            }

            UpdateExpressionIndicator(row);
            UpdateConfiguredPropertyRowTooltip(row);

            // Auto-enter expression editor when user committed "="-prefix text.
            if (!row.IsExpressionEditMode
                && row.TextBox is not null
                && editor == row.TextBox
                && CanEditRowAsExpression(row))
            {
                // A null Text is treated as empty, so the "=" test below simply fails for it.
                string raw = (row.TextBox.Text ?? string.Empty);
                if (raw.StartsWith("=", StringComparison.Ordinal))
                {
                    // The leading "=" is normalised away before the text is stored, so
                    // ExpressionText keeps the expression body. TextValue is copied across
                    // unchanged, so the last calculated value stays as it was.
                    string stripped = NormalizeExpressionLeadingEquals(raw);
                    row.Property = row.Property with
                    {
                        ExpressionText = stripped,
                        TextValue = row.Property.TextValue
                    };
                    // The flag must be set before ShowExpressionInRowEditor and the tooltip
                    // refresh so that they treat the row as being in expression mode; it also
                    // keeps this block from running again for the same row.
                    row.IsExpressionEditMode = true;
                    ShowExpressionInRowEditor(row);
                    UpdateExpressionIndicator(row);
                    UpdateConfiguredPropertyRowTooltip(row);
                    OpenExpressionPickerDialog(row);
                    // Focus and caret placement are posted through BeginInvoke so that they run
                    // after the current event handling and the picker call have finished. The
                    // editor is read again and checked for disposal because the row may have been
                    // rebuilt in the meantime. The caret goes to the end of the text with nothing
                    // selected.
                    _ = BeginInvoke(new Action(() =>
                    {
                        ApplyShortcutTextBox? activeEditor = row.TextBox;
                        if (activeEditor is not null && !activeEditor.IsDisposed)
                        {
                            _ = activeEditor.Focus();
                            activeEditor.SelectionStart = activeEditor.TextLength;
                            activeEditor.SelectionLength = 0;
                        }
                    }));
                }
            }

            return;
        }
    }

    /// <summary>
    /// The label and the mass label always get the full tooltip. The editor host and the editor get
    /// it only when the row is read-only; otherwise they get an empty string, which clears any
    /// tooltip set earlier.
    /// </summary>
    private void UpdateConfiguredPropertyRowTooltip(ConfiguredPropertyRow row)
    {
        string tooltip = BuildConfiguredPropertyTooltip(row);
        SetToolTip(row.Label, tooltip);

        bool readOnly = IsConfiguredPropertyRowReadOnly(row);
        SetToolTip(row.EditorHost, readOnly ? tooltip : string.Empty);
        SetToolTip(row.Editor, readOnly ? tooltip : string.Empty);
        SetToolTip(row.MassValueLabel, tooltip);
    }

    /// <summary>
    /// Checks the editor kinds in a fixed order (text box, tree drop-down, combo box, check box,
    /// mass label), and the first one present decides. The property's own IsReadOnly flag is used
    /// only when the row has none of these editors.
    /// </summary>
    private static bool IsConfiguredPropertyRowReadOnly(ConfiguredPropertyRow row)
    {
        if (row.TextBox is not null)
        {
            return row.TextBox.ReadOnly;
        }

        if (row.TreeDropDown is not null)
        {
            return row.TreeDropDown.IsReadOnly;
        }

        if (row.ComboBox is not null)
        {
            return row.ComboBox?.IsReadOnly == true;
        }

        if (row.CheckBox is not null)
        {
            return !row.CheckBox.Enabled;
        }

        if (row.MassValueLabel is not null)
        {
            return true; // always read-only
        }

        return row.Property.IsReadOnly;
    }

    /// <summary>
    /// Builds the right-click menu for a mass readout. getText is read when Copy is clicked, not
    /// when the menu is built, so the current display is copied.
    /// </summary>
    private static ContextMenuStrip CreateMassCopyContextMenu(Func<string> getText, Button? refreshButton)
    {
        var menu = new ContextMenuStrip();

        // Copy item
        var copyItem = new ToolStripMenuItem("Copy");
        copyItem.Click += (_, _) =>
        {
            // The display text is cut at the first " (", and empty results are skipped because
            // Clipboard.SetText rejects empty text.
            string value = StripMassStatusSuffix(getText());
            if (!string.IsNullOrEmpty(value))
            {
                Clipboard.SetText(value);
            }
        };
        menu.Items.Add(copyItem);

        // Refresh Mass item
        if (refreshButton is not null)
        {
            var refreshItem = new ToolStripMenuItem("Refresh mass");
            refreshItem.Click += (_, _) => refreshButton.PerformClick();
            // The refresh item's enabled state is read from the button each time the menu opens,
            // so the item tracks the button without any extra wiring. Clicking it runs the
            // button's own Click handler through PerformClick.
            menu.Opening += (_, _) => refreshItem.Enabled = refreshButton.Enabled;
            menu.Items.Add(refreshItem);
        }

        return menu;
    }

    /// <summary>
    /// Returns the text before the first " (". For example, "12.5 kg (stale)" becomes "12.5 kg".
    /// Null, empty text and text with no " (" come back unchanged.
    /// </summary>
    private static string StripMassStatusSuffix(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return text;
        }

        int firstParen = text.IndexOf(" (", StringComparison.Ordinal);
        // The test is > 0, not >= 0, so text that begins with " (" is returned whole rather than
        // cut to an empty string.
        if (firstParen > 0)
        {
            return text[..firstParen];
        }

        return text;
    }

    /// <summary>
    /// Builds the mass tooltip as a read-only value line, using the mass label's text as the name.
    /// Mass conversions and the multi-select mass summary are each added after a blank line when
    /// present, and the result goes on the label, the panel and the value label.
    /// </summary>
    private void UpdateMassTooltip(string massDisplay)
    {
        string tooltip = BuildValueTooltip(
            m_massLabel.Text,
            massDisplay,
            string.Empty,
            isExpression: false,
            isReadOnly: true);

        // Append mass conversions if computed.
        if (!string.IsNullOrWhiteSpace(m_loadedValues?.MassConversions))
        {
            tooltip = $"{tooltip}\n\n{m_loadedValues.MassConversions}";
        }

        if (!string.IsNullOrWhiteSpace(m_multiSelectMassTooltip))
        {
            tooltip = $"{tooltip}\n\n{m_multiSelectMassTooltip}";
        }

        SetToolTip(m_massLabel, tooltip);
        SetToolTip(m_massEditorPanel, tooltip);
        SetToolTip(m_massValueLabel, tooltip);
    }

    /// <summary>
    /// Sets a tooltip only when it differs from the current one, comparing ordinally. A null text
    /// is treated as empty, which clears the tooltip. A null control, or a tooltip component not
    /// yet created, makes the call do nothing.
    /// </summary>
    private void SetToolTip(Control? control, string? text)
    {
        if (control is null || m_toolTip is null)
        {
            return;
        }

        string normalized = text ?? string.Empty;
        // GetToolTip returning something other than a string also counts as a change, so the new
        // text is always applied in that case.
        if (m_toolTip.GetToolTip(control) is not string currentTooltip
            || !StringComparer.Ordinal.Equals(currentTooltip, normalized))
        {
            m_toolTip.SetToolTip(control, normalized);
        }
    }

    /// <summary>
    /// Sizes the owner-drawn tooltip before it is shown. The size must match how ToolTip_Draw lays
    /// the lines out, or text will be clipped or leave empty space.
    /// </summary>
    private void ToolTip_Popup(object? sender, PopupEventArgs e)
    {
        // Tooltips on disabled controls are cancelled outright, so they never appear.
        if (e.AssociatedControl is { Enabled: false })
        {
            e.Cancel = true;
            return;
        }

        string tooltipText = e.AssociatedControl is null
            ? string.Empty
            : m_toolTip.GetToolTip(e.AssociatedControl) ?? string.Empty;
        if (string.IsNullOrEmpty(tooltipText))
        {
            return;
        }

        Font regularFont = Control.DefaultFont;
        using var boldFont = new Font(regularFont, FontStyle.Bold);

        string[] lines = tooltipText.Split('\n');
        int maxWidth = 0;
        // The starting height of 6 leaves padding above and below the text. Each line then adds
        // its measured height plus a 2-pixel gap, the same step ToolTip_Draw uses. For example,
        // two 15-pixel lines give 6 + 17 + 17 = 40.
        int totalHeight = 6;
        foreach (string line in lines)
        {
            // Builder methods join lines with Environment.NewLine, so splitting on '\n' leaves a
            // trailing '\r' on each line, which is trimmed here and in ToolTip_Draw.
            string rawContent = line.TrimEnd('\r');
            bool isGroupLine = rawContent.Length > 0 && rawContent[0] == TooltipBoldLineMarker; // starts with STX → bold header line
            string content = isGroupLine ? rawContent[1..] : rawContent;
            Font lineFont = isGroupLine ? boldFont : regularFont;
            Size measured = TextRenderer.MeasureText(content, lineFont, Size.Empty,
                TextFormatFlags.SingleLine | TextFormatFlags.NoPadding);
            maxWidth = Math.Max(maxWidth, measured.Width);
            totalHeight += measured.Height + 2;
        }

        // The width is the widest measured line plus 10 pixels of horizontal padding.
        e.ToolTipSize = new Size(maxWidth + 10, totalHeight);
    }

    /// <summary>
    /// Draws each line at x + 4, starting 3 pixels below the top. A line that starts with \x2 has
    /// the marker removed and is drawn in bold. Lines advance by their measured height plus 2,
    /// which matches ToolTip_Popup.
    /// </summary>
    private void ToolTip_Draw(object? sender, DrawToolTipEventArgs e)
    {
        e.DrawBackground();
        e.DrawBorder();

        using var boldFont = new Font(e.Font, FontStyle.Bold);
        string[] lines = e.ToolTipText.Split('\n');
        int curY = e.Bounds.Y + 3;
        foreach (string line in lines)
        {
            string rawContent = line.TrimEnd('\r');
            bool isGroupLine = rawContent.Length > 0 && rawContent[0] == TooltipBoldLineMarker;
            string content = isGroupLine ? rawContent[1..] : rawContent;
            Font lineFont = isGroupLine ? boldFont : e.Font;
            int lineHeight = TextRenderer.MeasureText(content, lineFont, Size.Empty,
                TextFormatFlags.SingleLine | TextFormatFlags.NoPadding).Height;
            TextRenderer.DrawText(e.Graphics, content, lineFont,
                new Point(e.Bounds.X + 4, curY), SystemColors.InfoText,
                TextFormatFlags.SingleLine | TextFormatFlags.NoPadding);
            curY += lineHeight + 2;
        }
    }

    /// <summary>
    /// The displayed value and the read-only state come from the live editor. The order checked is
    /// check box, text box, tree drop-down, combo box, then mass label. When the row has none of
    /// these, the property's stored TextValue and IsReadOnly are used.
    /// </summary>
    private string BuildConfiguredPropertyTooltip(ConfiguredPropertyRow row)
    {
        string value = row.Property.TextValue ?? string.Empty;
        bool isReadOnly = row.Property.IsReadOnly;

        if (row.CheckBox is not null)
        {
            // A check box value is shown as "Yes" or "No" instead of its stored text.
            value = row.CheckBox.Checked ? "Yes" : "No";
            isReadOnly = !row.CheckBox.Enabled;
        }
        else if (row.TextBox is not null)
        {
            value = row.TextBox.Text;
            isReadOnly = row.TextBox.ReadOnly;
        }
        else if (row.TreeDropDown is not null)
        {
            value = row.TreeDropDown.SelectedValue;
            isReadOnly = row.TreeDropDown.IsReadOnly;
        }
        else if (row.ComboBox is not null)
        {
            value = row.ComboBox?.Text ?? string.Empty;
            isReadOnly = row.ComboBox?.IsReadOnly == true;
        }
        else if (row.MassValueLabel is not null)
        {
            value = row.MassValueLabel.Text; // always read-only Mass
            isReadOnly = true;
        }

        string displayName = row.Property.DisplayName;
        string definitionValue = row.Property.TextValue ?? string.Empty;
        string expressionText = row.Property.ExpressionText?.Trim() ?? string.Empty;
        // A row counts as calculated when it is not YesNo, has a stored expression, and still
        // shows exactly the stored TextValue. For example, with expression "A*2" and TextValue
        // "10", a text box showing "10" gets the two-line value and expression tooltip. If the box
        // shows "11", it falls through to the plain value tooltip.
        bool isCalculatedValue =
            row.Property.Type != PropertyPanelPropertyType.YesNo
            && !string.IsNullOrWhiteSpace(expressionText)
            && string.Equals(value ?? string.Empty, definitionValue, StringComparison.Ordinal);
        if (isCalculatedValue)
        {
            return BuildCalculatedExpressionTooltip(
                displayName,
                value,
                expressionText,
                row.Property.Tooltip,
                isReadOnly);
        }

        // Text in the editor that begins with "=" (leading spaces allowed) is shown as an
        // expression. YesNo rows never are.
        bool isExpression =
            row.Property.Type != PropertyPanelPropertyType.YesNo
            && !string.IsNullOrWhiteSpace(value)
            && value.TrimStart().StartsWith("=", StringComparison.Ordinal);
        return BuildValueTooltip(displayName, value, row.Property.Tooltip, isExpression, isReadOnly);
    }

    /// <summary>
    /// Produces a value line, then an "Expression = " line, then the configured tooltip as a bold
    /// \x2 header line when present. The value is flattened to one line, but the expression keeps
    /// its line breaks and loses a leading "=".
    /// </summary>
    private static string BuildCalculatedExpressionTooltip(
        string displayName,
        string value,
        string expression,
        string? configuredTooltip,
        bool isReadOnly)
    {
        var lines = new List<string>(2);
        lines.Add($"{displayName}: {(isReadOnly ? "Read-only Value" : "Value")} = {NormalizeTooltipValue(value, preserveLineBreaks: false)}");
        lines.Add("Expression = " + StripLeadingEquals(NormalizeTooltipValue(expression, preserveLineBreaks: true)));
        if (!string.IsNullOrWhiteSpace(configuredTooltip))
        {
            lines.Add(TooltipBoldLineMarker + configuredTooltip.Trim());
        }

        return string.Join(Environment.NewLine, lines);
    }

    /// <summary>
    /// Produces one line of the form "Name: Expression = …" or "Name: Value = …" ("Read-only Value"
    /// when read-only). Expressions keep their line breaks, and plain values are flattened to one
    /// line.
    /// </summary>
    private static string BuildValueTooltip(
        string displayName,
        string value,
        string? configuredTooltip,
        bool isExpression,
        bool isReadOnly)
    {
        string normalizedValue = NormalizeTooltipValue(value, isExpression);
        string baseTooltip = isExpression
            ? $"{displayName}: Expression = {StripLeadingEquals(normalizedValue)}"
            : $"{displayName}: {(isReadOnly ? "Read-only Value" : "Value")} = {normalizedValue}";

        if (string.IsNullOrWhiteSpace(configuredTooltip))
        {
            return baseTooltip;
        }

        // The configured note goes on its own line with the \x2 marker, so it is drawn in bold
        // below the value.
        return baseTooltip + Environment.NewLine + TooltipBoldLineMarker + configuredTooltip.Trim();
    }

    /// <summary>
    /// Blank input, or input that is still blank after normalising, becomes "(empty)", so a tooltip
    /// line never ends with an empty value.
    /// </summary>
    private static string NormalizeTooltipValue(string value, bool preserveLineBreaks)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return "(empty)";
        }

        string normalized = preserveLineBreaks
            ? value.Trim()
            : NormalizeSingleLineValue(value);
        return string.IsNullOrWhiteSpace(normalized) ? "(empty)" : normalized;
    }

    /// <summary>
    /// Turns every kind of line break into a single space and trims the ends. For example,
    /// "a\r\nb\n" becomes "a b". A null value becomes an empty string.
    /// </summary>
    private static string NormalizeSingleLineValue(string value)
    {
        return (value ?? string.Empty)
            .Replace("\r\n", " ", StringComparison.Ordinal)
            .Replace('\r', ' ')
            .Replace('\n', ' ')
            .Trim();
    }

    /// <summary>
    /// Removes one leading "=" and any whitespace after it, so "= x+1" becomes "x+1" and "=" alone
    /// becomes empty. Text without a leading "=" is returned unchanged.
    /// </summary>
    private static string StripLeadingEquals(string value)
    {
        if (string.IsNullOrEmpty(value) || value[0] != '=')
        {
            return value;
        }

        return value.Length <= 1 ? string.Empty : value[1..].TrimStart();
    }

    /// <summary>
    /// Sets the tooltip on the target-file label and throws for null values.
    /// </summary>
    private void UpdateTargetFileTooltip(PropertyPanelValues values)
    {
        ArgumentNullException.ThrowIfNull(values);

        // A multi-file selection takes priority. It shows a bold "Selected components:" header
        // with one file name per line, followed by the multi-select mass summary after a blank
        // line.
        if (m_multiSelectFileNames?.Count > 0)
        {
            string selectedText = "\x2Selected components:\n"
                + string.Join("\n", m_multiSelectFileNames);
            if (!string.IsNullOrWhiteSpace(m_multiSelectMassTooltip))
            {
                selectedText = $"{selectedText}\n\n{m_multiSelectMassTooltip}";
            }
            SetToolTip(m_targetFileLabel, selectedText);
            return;
        }

        // With a single target, the full path is preferred and the file name is used only when the
        // path is blank.
        string tooltipText = !string.IsNullOrWhiteSpace(values.TargetFilePath)
            ? values.TargetFilePath
            : values.TargetFileName ?? string.Empty;
        SetToolTip(m_targetFileLabel, tooltipText);
    }

    // --- Test dropdown + Not-In-List visual feedback ---

    private static readonly Color s_notInListForeColor = Color.FromArgb(200, 40, 40);
    private static readonly Color s_notInListBackColor = Color.FromArgb(255, 243, 205);
    private static readonly Font s_notInListFont = new("Segoe UI", PropertyValueFontSize, FontStyle.Bold);
    private static readonly Color s_attentionBackColorDark = Color.FromArgb(92, 72, 46);
    private static readonly Color s_attentionForeColorDark = Color.FromArgb(255, 176, 136);
    private static readonly Color s_autoSizeActiveIndicatorColor = Color.FromArgb(60, 170, 80);
    private static readonly string[] s_testListOptions = { string.Empty, "1", "2", "3", "test2", "test3", "test4" };
    private static readonly string[] s_testComboOptions = { "4", "5", "6" };
    private static readonly Color s_variesForeColor = Color.FromArgb(160, 160, 160);
    private sealed class ComboDropDownWidthCache
    {
        public int ItemCount;
        public int LongestItemLength;
        public Font Font;
        public int Width;
        public string? Text;
        public int ScreenX;
        public int WorkingAreaRight;
        public int DropDownWidth;
    }

    /// <summary>
    /// ToString returns Value, not DisplayText, so any code that formats an item through ToString
    /// gets the stored value, and a null Value gives an empty string.
    /// </summary>
    private sealed record ComboListItem(string DisplayText, string Value, bool IsCategory, int? CategoryId = null)
    {
        public override string ToString()
        {
            return Value ?? string.Empty;
        }
    }

    /// <summary>
    /// Disposing clears the owner's m_autoSizeProbeForPass, so wrapping a pass in a using block
    /// resets the probe even when the pass throws.
    /// </summary>
    private sealed class AutoSizeProbeScope : IDisposable
    {
        private PropertyPanelControl owner;

        public AutoSizeProbeScope(PropertyPanelControl owner)
        {
            this.owner = owner;
        }

        public void Dispose()
        {
            owner.m_autoSizeProbeForPass = null;
        }
    }

    /// <summary>
    /// A panel whose horizontal scrollbar is always suppressed and whose vertical scrollbar is
    /// either always hidden or shown only when the content is taller than the client area.
    /// </summary>
    private sealed class ScrollbarVisibilityPanel : Panel
    {
        private const int SB_HORZ = 0;
        private const int SB_VERT = 1;
        private const int GWL_STYLE = -16;
        private const int WM_MOUSEWHEEL = 0x020A;
        private const int WM_STYLECHANGED = 0x007D;
        private const int WS_VSCROLL = 0x00200000;
        private const int WS_HSCROLL = 0x00100000;
        private const uint SWP_NOSIZE = 0x0001;
        private const uint SWP_NOMOVE = 0x0002;
        private const uint SWP_NOZORDER = 0x0004;
        private const uint SWP_NOACTIVATE = 0x0010;
        private const uint SWP_FRAMECHANGED = 0x0020;

        [DllImport("user32.dll")]
        private static extern bool ShowScrollBar(IntPtr hWnd, int wBar, bool bShow);

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(
            IntPtr hWnd,
            IntPtr hWndInsertAfter,
            int x,
            int y,
            int cx,
            int cy,
            uint uFlags);

        /// <summary>
        /// Starts in the hidden state, so the vertical scrollbar is suppressed until HideScrollbar
        /// is set to false.
        /// </summary>
        private bool m_hideScrollbar = true;

        public ScrollbarVisibilityPanel()
        {
            DoubleBuffered = true;
            ResizeRedraw = true;
        }

        /// <summary>
        /// Changing this flag recreates the window handle when one exists, so that CreateParams is
        /// read again with the new style bits.
        /// </summary>
        public bool HideScrollbar
        {
            get => m_hideScrollbar;
            set
            {
                if (m_hideScrollbar == value)
                {
                    return;
                }

                m_hideScrollbar = value;
                if (IsHandleCreated)
                {
                    RecreateHandle();
                }

                Invalidate();
            }
        }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams createParams = base.CreateParams;
                // The horizontal scroll style is never requested. The vertical one is removed only
                // while the scrollbar is hidden.
                createParams.Style &= ~WS_HSCROLL;
                if (m_hideScrollbar)
                {
                    createParams.Style &= ~WS_VSCROLL;
                }

                return createParams;
            }
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            ApplyScrollbarVisibility();
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            ApplyScrollbarVisibility();
        }

        /// <summary>
        /// The message is processed by the base class first, because it can add scroll styles
        /// again. While hidden, the styles are stripped after a few specific messages. Otherwise,
        /// mouse-wheel and a few other messages trigger a check of whether the vertical bar is
        /// needed.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            if (m_hideScrollbar)
            {
                if (m.Msg == 0x0005 || m.Msg == 0x007B || m.Msg == WM_STYLECHANGED)
                {
                    EnsureScrollStylesHidden();
                }

                return;
            }

            if (m.Msg == WM_MOUSEWHEEL || m.Msg == 0x000F || m.Msg == 0x0005 || m.Msg == 0x007B)
            {
                UpdateScrollbarVisibility();
            }
        }

        private void ApplyScrollbarVisibility()
        {
            if (m_hideScrollbar)
            {
                EnsureScrollStylesHidden();
                return;
            }

            UpdateScrollbarVisibility();
        }

        /// <summary>
        /// Clears both scroll style bits on the live window when either is set.
        /// </summary>
        private void EnsureScrollStylesHidden()
        {
            if (!IsHandleCreated)
            {
                return;
            }

            int style = GetWindowLong(Handle, GWL_STYLE);
            int updatedStyle = style & ~(WS_HSCROLL | WS_VSCROLL);
            if (style != updatedStyle)
            {
                _ = SetWindowLong(Handle, GWL_STYLE, updatedStyle);
                // Changing the style alone does not update the non-client frame. SWP_FRAMECHANGED
                // forces it to recalculate, while the other flags keep the position, size, z-order
                // and activation as they were.
                _ = SetWindowPos(
                    Handle,
                    IntPtr.Zero,
                    0,
                    0,
                    0,
                    0,
                    SWP_NOMOVE | SWP_NOSIZE | SWP_NOZORDER | SWP_NOACTIVATE | SWP_FRAMECHANGED);
            }

            // Both bars are hidden explicitly as well, even when the style was already clear.
            _ = ShowScrollBar(Handle, SB_HORZ, false);
            _ = ShowScrollBar(Handle, SB_VERT, false);
        }

        /// <summary>
        /// Keeps the horizontal bar hidden and shows the vertical bar only when the panel is not in
        /// hidden mode and the content needs it.
        /// </summary>
        private void UpdateScrollbarVisibility()
        {
            if (!IsHandleCreated)
            {
                return;
            }

            bool showVertical = !m_hideScrollbar && ShouldShowVerticalScrollbar();
            _ = ShowScrollBar(Handle, SB_HORZ, false);
            _ = ShowScrollBar(Handle, SB_VERT, showVertical);
        }

        /// <summary>
        /// The decision uses AutoScrollMinSize.Height, not the actual child bounds. For example, a
        /// height of 500 in a 300-pixel client area shows the bar, while 0 or anything up to 300
        /// hides it.
        /// </summary>
        private bool ShouldShowVerticalScrollbar()
        {
            int visibleHeight = AutoScrollMinSize.Height;
            if (visibleHeight <= 0)
            {
                return false;
            }

            return visibleHeight > ClientSize.Height;
        }
    }

    internal sealed partial class CategorizedTreeDropDown : Control
    {
        [DllImport("gdi32.dll")]
        private static extern int SetTextColor(IntPtr hdc, int crColor);

        [DllImport("gdi32.dll")]
        private static extern int SetBkColor(IntPtr hdc, int crColor);

        private const int ArrowButtonWidth = 17;
        private const int WM_PAINT = 0x000F;

        /// <summary>
        /// Packs the colour into the Win32 COLORREF layout, with red in the low byte, then green,
        /// then blue, and no alpha. For example, pure red (255, 0, 0) gives 255, and pure blue
        /// gives 0xFF0000.
        /// </summary>
        private static int ToWin32Color(Color c)
        {
            return c.R | (c.G << 8) | (c.B << 16);
        }

        private bool m_isReadOnly;
        private string m_text = string.Empty;
        private ToolStripDropDown? m_dropDown;
        private TreeView? m_treeView;
        private IReadOnlyList<PropertyPanelListItemDefinition>? m_listItems;
        private bool m_listOnly;
        private TreeDropDownKeyboardHook? m_keyboardHook;
        private bool m_suppressNextAutoClose;

        public event EventHandler? ValueSelected;
        public event EventHandler? ApplyShortcutRequested;
        public event EventHandler? EscapeRequested;

        public bool IsReadOnly
        {
            get => m_isReadOnly;
            set
            {
                if (m_isReadOnly == value)
                {
                    return;
                }

                m_isReadOnly = value;
                Invalidate();
            }
        }

        public bool AllowScrollWheel { get; set; }

        public bool ListOnly
        {
            get => m_listOnly;
            set => m_listOnly = value;
        }

        public string SelectedValue
        {
            get => m_text;
            set
            {
                if (m_text == value)
                {
                    return;
                }

                // The null check runs before the value is coalesced, so setting null when the
                // value is already empty still reassigns it and triggers a repaint.
                m_text = value ?? string.Empty;
                Invalidate();
            }
        }

        public Color TextBackColor { get; set; } = SystemColors.Window;

        public Color TextForeColor { get; set; } = SystemColors.WindowText;

        public Color ReadOnlyBackColor { get; set; } = SystemColors.Control;

        public Color ReadOnlyForeColor { get; set; } = SystemColors.GrayText;

        public Color SelectionBackColor { get; set; } = SystemColors.Highlight;

        public Color SelectionForeColor { get; set; } = SystemColors.HighlightText;

        public CategorizedTreeDropDown()
        {
            SetStyle(
                ControlStyles.UserPaint |
                ControlStyles.ResizeRedraw |
                ControlStyles.AllPaintingInWmPaint |
                ControlStyles.OptimizedDoubleBuffer, true);
            TabStop = true;
            Cursor = Cursors.Default;
        }

        public bool CloseDropDownIfOpen()
        {
            if (m_dropDown?.Visible == true)
            {
                m_dropDown.Close();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only stores the items and the list-only flag; no drop-down content is built here.
        /// </summary>
        public void SetItems(IReadOnlyList<PropertyPanelListItemDefinition> items, bool listOnly)
        {
            m_listItems = items;
            m_listOnly = listOnly;
        }

        /// <summary>
        /// Treating Escape as an input key lets it reach OnKeyDown instead of being handled as a
        /// dialog key by the form.
        /// </summary>
        protected override bool IsInputKey(Keys keyData)
        {
            if ((keyData & Keys.KeyCode) == Keys.Escape)
            {
                return true;
            }

            return base.IsInputKey(keyData);
        }

        /// <summary>
        /// Enter asks for the apply shortcut, and F4 or Alt+Down opens the drop-down. Escape first
        /// closes an open drop-down and raises EscapeRequested only when none is open, so the first
        /// press dismisses the list without cancelling the edit.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            if (e.KeyCode == Keys.Enter)
            {
                ApplyShortcutRequested?.Invoke(this, EventArgs.Empty);
                e.Handled = true;
                e.SuppressKeyPress = true;
                return;
            }

            if (e.KeyCode == Keys.F4 || (e.KeyCode == Keys.Down && e.Alt))
            {
                OpenDropDown();
                e.Handled = true;
                e.SuppressKeyPress = true;
                return;
            }

            if (e.KeyCode == Keys.Escape && m_dropDown?.Visible == true)
            {
                m_dropDown.Close();
                e.Handled = true;
                return;
            }

            if (e.KeyCode == Keys.Escape)
            {
                EscapeRequested?.Invoke(this, EventArgs.Empty);
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
        }

        /// <summary>
        /// A left click toggles the drop-down, closing it when it is visible and otherwise focusing
        /// the control and opening it. Read-only controls and other mouse buttons are ignored.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            if (e.Button != MouseButtons.Left || m_isReadOnly)
            {
                return;
            }

            if (m_dropDown?.Visible == true)
            {
                m_dropDown.Close();
                return;
            }

            Focus();
            OpenDropDown();
        }

        /// <summary>
        /// Wheel events are swallowed unless AllowScrollWheel is set or the drop-down is open, so
        /// MouseWheel handlers do not see a wheel over the closed control.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            if (!AllowScrollWheel && m_dropDown?.Visible != true)
            {
                return;
            }

            base.OnMouseWheel(e);
        }
    }
}
