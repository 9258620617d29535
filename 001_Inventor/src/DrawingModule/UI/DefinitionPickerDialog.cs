/*
 * Lets the user pick one title block or border definition name from a template's list. The
 * current value is selected when it is in the list, else the one the template's first sheet uses,
 * which is marked in the list.
 */
using System.Windows.Forms;

namespace DrawingModule.UI
{
    internal static class DefinitionPickerDialog
    {
        /// <summary>Returns the chosen name, or null when the user cancels.</summary>
        internal static string Pick(IWin32Window owner, string title, IReadOnlyList<string> names, string currentName, string firstSheetName, DialogTheme theme)
        {
            // Disposed when Pick returns, but the selection is read in the return expression
            // first, so disposal does not lose it.
            using var form = new Form
            {
                Text = title,
                StartPosition = FormStartPosition.CenterParent,
                ShowInTaskbar = false,
                MinimizeBox = false,
                MaximizeBox = false,
                ClientSize = new System.Drawing.Size(360, 300),
                Padding = new Padding(8),
                BackColor = theme.FormBackground,
                ForeColor = theme.ContentForeground,
            };
            var list = new ListBox { Dock = DockStyle.Fill, BackColor = theme.ContentBackground, ForeColor = theme.ContentForeground };
            foreach (string name in names)
            {
                // The suffix only changes the displayed text: list rows stay one-to-one with
                // names, so the return maps the selected row back to the plain name without the "
                // (first sheet)" suffix.
                list.Items.Add(string.Equals(name, firstSheetName, StringComparison.OrdinalIgnoreCase) ? name + " (first sheet)" : name);
            }

            int index = IndexOf(names, currentName);
            // Falls back to the first-sheet entry, then to row 0 when neither name is found.
            // Example: names A, B, C with current "x" and first sheet "b" selects row 1, because
            // matching ignores case.
            list.SelectedIndex = index >= 0 ? index : Math.Max(0, IndexOf(names, firstSheetName));

            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, AutoSize = true, BackColor = theme.ButtonBackground, ForeColor = theme.ButtonForeground };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, AutoSize = true, BackColor = theme.ButtonBackground, ForeColor = theme.ButtonForeground };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            // Setting DialogResult on a modal form closes it, so a double-click acts like OK.
            list.DoubleClick += (s, e) => form.DialogResult = DialogResult.OK;
            form.AcceptButton = ok;
            form.CancelButton = cancel;
            form.Controls.Add(list);
            form.Controls.Add(buttons);

            // Cancel, closing the window or having no selected row all give null.
            return form.ShowDialog(owner) == DialogResult.OK && list.SelectedIndex >= 0 ? names[list.SelectedIndex] : null;
        }

        /// <summary>
        /// Uses an ordinal, case-insensitive comparison; with duplicate names the first one wins,
        /// and it returns -1 when none match.
        /// </summary>
        private static int IndexOf(IReadOnlyList<string> names, string name)
        {
            for (int i = 0; i < names.Count; i++)
            {
                if (string.Equals(names[i], name, StringComparison.OrdinalIgnoreCase)) return i;
            }

            return -1;
        }
    }
}
