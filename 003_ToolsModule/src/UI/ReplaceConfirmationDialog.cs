/*
 * Builds a fixed-size modal confirmation that is shown before a placed part is swapped. It states
 * how many occurrences of the target file will be replaced by the source file and warns about
 * constraints. Colors come from a DialogTheme obtained from the Inventor application. The outcome
 * is reported only through DialogResult: OK from the OK button or Enter, and Cancel from the
 * Cancel button or Escape.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;

namespace ToolsModule.UI
{
    internal sealed class ReplaceConfirmationDialog : Form
    {
        internal ReplaceConfirmationDialog(int occurrenceCount, string targetFileName, string sourceFileName, Inventor.Application invApp)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(targetFileName, nameof(targetFileName));
            ArgumentException.ThrowIfNullOrWhiteSpace(sourceFileName, nameof(sourceFileName));

            Text = "Confirm replacement";

            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            ClientSize = new Size(580, 240);
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            // KeyPreview lets the form's KeyDown handler see Escape even while a child control
            // such as a button has focus.
            KeyPreview = true;

            DialogTheme theme = DialogTheme.Get(invApp);
            BackColor = theme.FormBackground;
            ForeColor = theme.ContentForeground;

            BuildUi(occurrenceCount, targetFileName, sourceFileName, theme);
            KeyDown += OnKeyDown;
        }

        private void BuildUi(int occurrenceCount, string targetFileName, string sourceFileName, DialogTheme theme)
        {
            Label groupLabel = new Label()
            {
                Text = "Replace with selected - Summary",
                Location = new Point(16, 20),
                AutoSize = true,
                ForeColor = theme.SectionHeaderForeground,
                Font = new Font(SystemFonts.DefaultFont, FontStyle.Bold)
            };

            // Only a count of exactly 1 gets the singular wording; any other value, including 0,
            // uses the "All N occurrences" form.
            string summaryText = occurrenceCount == 1
                ? $"1 occurrence of '{targetFileName}' will be replaced by '{sourceFileName}'."
                : $"All {occurrenceCount} occurrences of '{targetFileName}' will be replaced by '{sourceFileName}'.";

            Label summaryLabel = new Label()
            {
                Text = summaryText,
                Location = new Point(16, 60),
                Size = new Size(ClientSize.Width - 32, 60),
                ForeColor = theme.ContentForeground,
                AutoEllipsis = false
            };

            Label warningLabel = new Label()
            {
                Text = "Note: Constraints may not work correctly after the replacement.",
                Location = new Point(16, 130),
                Size = new Size(ClientSize.Width - 32, 40),
                ForeColor = theme.ErrorForeground,
                Font = new Font(SystemFonts.DefaultFont, FontStyle.Italic),
                AutoEllipsis = false
            };

            // Buttons are placed from the bottom-right of the 580x240 client area: OK sits at x
            // 366, y 196, and Cancel at x 466, so Cancel ends 16 pixels from the right edge and
            // both end 16 pixels from the bottom.
            Button okButton = CreateButton("OK", ClientSize.Width - 214, ClientSize.Height - 44, 92, 28, theme);
            okButton.DialogResult = DialogResult.OK;
            okButton.AccessibleName = "Confirm and replace";
            // Setting DialogResult and closing explicitly gives the same outcome the button's own
            // DialogResult gives under ShowDialog.
            okButton.Click += (_, _) => { DialogResult = DialogResult.OK; Close(); };

            Button cancelButton = CreateButton("Cancel", ClientSize.Width - 114, ClientSize.Height - 44, 98, 28, theme);
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.AccessibleName = "Cancel";
            cancelButton.Click += (_, _) => { DialogResult = DialogResult.Cancel; Close(); };

            // Through these form properties, Enter clicks the OK button and Escape clicks the
            // Cancel button.
            AcceptButton = okButton;
            CancelButton = cancelButton;

            Controls.AddRange(new Control[] { groupLabel, summaryLabel, warningLabel, okButton, cancelButton });
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                DialogResult = DialogResult.Cancel;
                Close();
            }
        }

        private static Button CreateButton(string text, int left, int top, int width, int height, DialogTheme theme)
        {
            Button b = new Button()
            {
                Text = text,
                Location = new Point(left, top),
                Size = new Size(width, height),
                FlatStyle = FlatStyle.Flat,
                BackColor = theme.ButtonBackground,
                ForeColor = theme.ButtonForeground
            };
            b.FlatAppearance.BorderColor = theme.ButtonBorder;
            return b;
        }
    }
}
