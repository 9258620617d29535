/*
 * Asks whether an action may go ahead although some values break their mandatory or list-only
 * rules. Modal; true means "go ahead anyway".
 */
using System.Drawing;
using System.Windows.Forms;
using PropertyTools.Utilities;

namespace PropertyTools.UI
{
    /// <summary>
    /// A stateless helper: each call builds a new form, blocks until the user closes it, and
    /// returns only the user's answer.
    /// </summary>
    internal static class MandatoryRelaxDialog
    {
        /// <summary>
        /// Example: scopeLabel "the component", action "Apply", subject "edited values" asks
        /// "Apply edited values to the component anyway?" above the list of descriptions.
        /// </summary>
        public static bool TryShow(IWin32Window owner, IReadOnlyList<string> nonCompliantDescriptions, string scopeLabel, string action, string subject)
        {
            // The using block disposes the form and its child controls once ShowDialog returns, so
            // no form outlives a call.
            using (var form = new Form())
            {
                form.Text = action;
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                // CenterParent needs an owner to centre on, so a null owner falls back to the
                // centre of the screen.
                form.StartPosition = owner != null ? FormStartPosition.CenterParent : FormStartPosition.CenterScreen;
                form.MinimizeBox = false;
                form.MaximizeBox = false;
                form.ShowInTaskbar = false;
                form.ClientSize = new Size(420, 260);
                form.Font = UiFontCache.Get("Segoe UI", 9f);

                var header = new Label
                {
                    Dock = DockStyle.Top,
                    Height = 48,
                    Padding = new Padding(10, 10, 10, 0),
                    Text = $"Some values do not meet their rules:{Environment.NewLine}{action} {subject} to {scopeLabel} anyway?"
                };
                var list = new ListBox
                {
                    Dock = DockStyle.Fill,
                    IntegralHeight = false
                };
                // A null description list gives an empty list box instead of an exception.
                foreach (string description in nonCompliantDescriptions ?? Array.Empty<string>())
                {
                    list.Items.Add(description);
                }

                var buttons = new FlowLayoutPanel
                {
                    Dock = DockStyle.Bottom,
                    Height = 40,
                    FlowDirection = FlowDirection.RightToLeft,
                    Padding = new Padding(6)
                };
                var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, AutoSize = true };
                var okButton = new Button { Text = action + " anyway", DialogResult = DialogResult.OK, AutoSize = true };
                // With RightToLeft flow, the first control added sits rightmost, so Cancel ends up
                // on the right and the OK button to its left.
                buttons.Controls.Add(cancelButton);
                buttons.Controls.Add(okButton);

                // WinForms docks the last-added control first: the buttons take the bottom, then
                // the header takes the top, and the list, added first, fills what is left.
                // Changing this order would let the list cover the other two.
                form.Controls.Add(list);
                form.Controls.Add(header);
                form.Controls.Add(buttons);
                // Enter clicks the OK button and Esc clicks Cancel.
                form.AcceptButton = okButton;
                form.CancelButton = cancelButton;

                // Any result other than OK, including closing the window from its title bar,
                // returns false.
                return form.ShowDialog(owner) == DialogResult.OK;
            }
        }
    }
}
