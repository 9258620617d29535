/*
 * Modal prompt that tells the user a typed mate value is illegal and returns their choice through
 * DialogResult. EditResult means keep editing; RestoreResult means go back to the earlier valid
 * value. The caller supplies the theme, and both values are only displayed, never checked. Enter
 * and Esc both lead to editing, so restoring needs a deliberate click on the restore button.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ToolsModule.UI
{
    /// <summary>
    /// Shown when a typed value is illegal. Presents the user with an
    /// explicit choice: keep editing the value, or return to the valid
    /// value that was in place before editing started.
    /// </summary>
    internal sealed class IllegalValueDialog : Form
    {
        /// <summary>
        /// Callers must compare against these constants rather than assume OK or Cancel: editing
        /// maps to Abort and restoring to OK, while closing from the title bar returns Cancel,
        /// which matches neither.
        /// </summary>
        internal const DialogResult EditResult = DialogResult.Abort;
        internal const DialogResult RestoreResult = DialogResult.OK;

        internal IllegalValueDialog(string typedValue, string validValue, DialogTheme theme)
        {
            Text = "Illegal value";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            ClientSize = new Size(480, 192);
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            // KeyPreview lets the form see Esc in OnKeyDown before the focused button does.
            KeyPreview = true;
            BackColor = theme.FormBackground;
            ForeColor = theme.ContentForeground;

            BuildUi(typedValue, validValue, theme);
            KeyDown += OnKeyDown;
        }

        private void BuildUi(string typedValue, string validValue, DialogTheme theme)
        {
            // Blank or whitespace-only values are shown as "(empty)", both in the message and on
            // the restore button.
            string shownTyped = string.IsNullOrWhiteSpace(typedValue) ? "(empty)" : typedValue;
            string shownValid = string.IsNullOrWhiteSpace(validValue) ? "(empty)" : validValue;

            Label title = new()
            {
                Text = "The entered value is illegal",
                Location = new Point(16, 16),
                AutoSize = true,
                ForeColor = theme.ErrorForeground,
                Font = new Font(SystemFonts.DefaultFont, FontStyle.Bold)
            };

            Label message = new()
            {
                Text =
                    $"\"{shownTyped}\" is not a valid value for this mate.\r\n\r\n" +
                    $"Keep editing it, or return to the value that was in place before you started editing:\r\n" +
                    $"\"{shownValid}\".",
                Location = new Point(16, 50),
                Size = new Size(ClientSize.Width - 32, 84),
                ForeColor = theme.ContentForeground
            };

            // Both buttons sit at top = 192 - 44 = 148 with a height of 28, leaving 16 px below
            // them.
            Button editButton = CreateButton("Edit value", 16, ClientSize.Height - 44, width: 110, height: 28,
                theme);
            editButton.DialogResult = EditResult;
            editButton.AccessibleName = "Keep editing the illegal value";
            editButton.Click += (_, _) => { DialogResult = EditResult; Close(); };

            Button restoreButton = CreateButton($"Return to \"{shownValid}\"",
                left: ClientSize.Width - 16 - 210, top: ClientSize.Height - 44, width: 210, height: 28, theme);
            restoreButton.DialogResult = RestoreResult;
            // AutoEllipsis shortens a long valid value in the 210 px button with an ellipsis
            // instead of clipping it mid-character; the accessible name keeps the full text.
            restoreButton.AutoEllipsis = true;
            restoreButton.AccessibleName = $"Return to the valid value {shownValid}";
            restoreButton.Click += (_, _) => { DialogResult = RestoreResult; Close(); };

            // Enter and Esc both map to the edit button, so a quick keystroke never discards what
            // the user typed.
            AcceptButton = editButton;
            CancelButton = editButton;

            Controls.AddRange(new Control[] { title, message, editButton, restoreButton });
        }

        private void OnKeyDown(object? sender, KeyEventArgs e)
        {
            // Esc is also caught here through KeyPreview and yields EditResult, matching
            // CancelButton.
            if (e.KeyCode == Keys.Escape)
            {
                DialogResult = EditResult;
                Close();
            }
        }

        private static Button CreateButton(string text, int left, int top, int width, int height,
            DialogTheme theme)
        {
            Button btn = new()
            {
                Text = text,
                Location = new Point(left, top),
                Size = new Size(width, height),
                FlatStyle = FlatStyle.Flat,
                BackColor = theme.ButtonBackground,
                ForeColor = theme.ButtonForeground,
            };
            btn.FlatAppearance.BorderColor = theme.ButtonBorder;
            return btn;
        }
    }
}
