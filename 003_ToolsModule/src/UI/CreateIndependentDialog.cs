/*
 * The Create independent dialog: the new file name for the copy, or, where Vault numbering is
 * allowed, the choice of taking the next number of a Vault numbering scheme instead.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ToolsModule.UI
{
    /// <summary>
    /// The caller reads NewName, UseVaultNumbering and SchemeName once the dialog returns OK.
    /// </summary>
    internal sealed class CreateIndependentDialog : Form
    {
        private readonly TextBox m_nameTextBox = new();
        private readonly CheckBox m_useVaultCheckBox = new();
        private readonly ComboBox m_schemeComboBox = new();
        /// <summary>
        /// Kept so UseVaultNumbering is false whenever Vault numbering is not allowed, even though
        /// the checkbox may be checked by default while hidden.
        /// </summary>
        private readonly bool m_allowVaultNumbering;

        /// <summary>
        /// Surrounding spaces are removed, so a name typed with a trailing space is returned
        /// without it.
        /// </summary>
        internal string NewName => m_nameTextBox.Text.Trim();

        /// <summary>
        /// Both conditions are needed: the checkbox alone can be checked while hidden.
        /// </summary>
        internal bool UseVaultNumbering => m_allowVaultNumbering && m_useVaultCheckBox.Checked;

        /// <summary>Blank for the "(Vault default)" entry.</summary>
        internal string SchemeName => m_schemeComboBox.SelectedIndex > 0 ? m_schemeComboBox.SelectedItem.ToString() : string.Empty;

        internal CreateIndependentDialog(string suggestedName, CreateIndependentOptions options, IReadOnlyList<VaultScheme> schemes, Inventor.Application invApp)
        {
            Text = "Create independent";
            m_allowVaultNumbering = options.AllowVaultNumbering;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(440, 170);
            DialogTheme theme = DialogTheme.Get(invApp);
            BackColor = theme.FormBackground;
            ForeColor = theme.ContentForeground;

            var nameLabel = new Label { Text = "New file name:", Location = new Point(16, 19), AutoSize = true };
            m_nameTextBox.Location = new Point(130, 16);
            m_nameTextBox.Width = 290;
            m_nameTextBox.Text = suggestedName;
            m_nameTextBox.BackColor = theme.InputBackground;
            m_nameTextBox.ForeColor = theme.ContentForeground;

            m_useVaultCheckBox.Text = "Vault numbering scheme:";
            m_useVaultCheckBox.Location = new Point(16, 52);
            m_useVaultCheckBox.AutoSize = true;
            m_useVaultCheckBox.Visible = options.AllowVaultNumbering;
            // Set even when the checkbox is hidden; the allow flag keeps that from having any
            // effect.
            m_useVaultCheckBox.Checked = options.UseVaultNumberingByDefault;
            m_schemeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            m_schemeComboBox.Location = new Point(200, 50);
            m_schemeComboBox.Width = 220;
            m_schemeComboBox.Visible = options.AllowVaultNumbering;
            // Index 0 is the default entry, so a real scheme starts at index 1, and SchemeName
            // returns blank for index 0.
            m_schemeComboBox.Items.Add("(Vault default)");
            foreach (VaultScheme scheme in schemes)
                m_schemeComboBox.Items.Add(scheme.Name);
            // A blank or unknown saved name gives -1, and Math.Max turns that into 0, the default
            // entry. With a saved scheme found at index 2, that entry is selected.
            int saved = string.IsNullOrWhiteSpace(options.DefaultVaultSchemeName) ? -1 : m_schemeComboBox.FindStringExact(options.DefaultVaultSchemeName);
            m_schemeComboBox.SelectedIndex = Math.Max(0, saved);
            m_useVaultCheckBox.CheckedChanged += (_, _) => UpdateEnabled();
            // Called once here so the enabled states match the initial check before the user
            // changes anything.
            UpdateEnabled();

            // Their DialogResult closes the form with that result; Enter and Esc press them
            // through AcceptButton and CancelButton.
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(234, 124), Size = new Size(90, 30) };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(330, 124), Size = new Size(90, 30) };
            foreach (Button button in new[] { ok, cancel })
            {
                button.BackColor = theme.ButtonBackground;
                button.ForeColor = theme.ButtonForeground;
            }
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.AddRange(new Control[] { nameLabel, m_nameTextBox, m_useVaultCheckBox, m_schemeComboBox, ok, cancel });
        }

        /// <summary>
        /// The name box is disabled only while Vault numbering will actually be used. The scheme
        /// list follows the checkbox alone, which is harmless because both are hidden when Vault
        /// numbering is not allowed.
        /// </summary>
        private void UpdateEnabled()
        {
            m_nameTextBox.Enabled = !UseVaultNumbering;
            m_schemeComboBox.Enabled = m_useVaultCheckBox.Checked;
        }
    }
}
