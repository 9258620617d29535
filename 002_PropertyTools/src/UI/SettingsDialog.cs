/*
 * The add-in's settings dialog, opened by the Configuration button: a "Properties" page that edits
 * the property definitions the panel shows, then one page per loaded module from its
 * CreateSettingsPage(). OK saves every page (IModuleSettingsPage.Save) and the main configuration;
 * a page that refuses with InvalidOperationException is shown its message and the dialog stays open.
 */
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using PropertyTools.Configuration;
using PropertyTools.Modules;
using PropertyTools.Utilities;

namespace PropertyTools.UI
{
    public sealed class SettingsDialog : Form
    {
        public const string PropertiesPageName = "Properties";

        private readonly TabControl m_tabs = new TabControl();
        private readonly Button m_okButton = new Button();
        private readonly Button m_cancelButton = new Button();
        private readonly PropertyToolsConfiguration m_configuration;
        private readonly PropertiesSettingsPage m_propertiesPage;

        public SettingsDialog(IEnumerable<IPropertyToolsModule> modules, string pageName)
        {
            Text = "Property Tools Settings";
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            MinimizeBox = false;
            ClientSize = new Size(760, 560);

            m_configuration = PropertyToolsConfigurationStore.Load();
            m_propertiesPage = new PropertiesSettingsPage(m_configuration);
            AddPage(PropertiesPageName, m_propertiesPage);

            foreach (var module in modules ?? Enumerable.Empty<IPropertyToolsModule>())
            {
                Control page;
                try
                {
                    page = module.CreateSettingsPage();
                }
                catch (Exception ex)
                {
                    PropertyToolsLog.Write("SettingsDialog", $"Settings page of {module.ModuleId} failed", ex);
                    continue;
                }

                if (page == null) continue;
                // A page that takes the document categories of the main configuration gets them
                // before it is shown; it loads its values from that call.
                page.GetType().GetMethod("SetCategories", BindingFlags.Public | BindingFlags.Instance)
                    ?.Invoke(page, new object[] { m_configuration.Categories });
                AddPage(module.DisplayName, page).Tag = module.ModuleId;
            }

            m_tabs.Dock = DockStyle.Fill;
            m_okButton.Text = "OK";
            m_okButton.Click += (_, _) => SaveAndClose();
            m_cancelButton.Text = "Cancel";
            m_cancelButton.DialogResult = DialogResult.Cancel;

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Padding = new Padding(6) };
            buttons.Controls.Add(m_cancelButton);
            buttons.Controls.Add(m_okButton);
            Controls.Add(m_tabs);
            Controls.Add(buttons);
            AcceptButton = m_okButton;
            CancelButton = m_cancelButton;

            SelectPage(pageName);
        }

        /// <summary>
        /// Opens the dialog modally on the named page (a page's title or a module's id; the first
        /// page for null or an unknown name). True when OK saved the settings.
        /// </summary>
        public static bool ShowSettings(IWin32Window owner, IEnumerable<IPropertyToolsModule> modules, string pageName)
        {
            using (var dialog = new SettingsDialog(modules, pageName))
            {
                return dialog.ShowDialog(owner) == DialogResult.OK;
            }
        }

        private TabPage AddPage(string title, Control page)
        {
            page.Dock = DockStyle.Fill;
            var tab = new TabPage(title);
            tab.Controls.Add(page);
            m_tabs.TabPages.Add(tab);
            return tab;
        }

        private void SelectPage(string pageName)
        {
            if (string.IsNullOrEmpty(pageName)) return;
            foreach (TabPage tab in m_tabs.TabPages)
            {
                if (string.Equals(tab.Text, pageName, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(tab.Tag as string, pageName, StringComparison.OrdinalIgnoreCase))
                {
                    m_tabs.SelectedTab = tab;
                    return;
                }
            }
        }

        /// <summary>
        /// Saves every page in tab order (a control that is no page itself may hold several), the
        /// Properties page with it the main configuration; closes with OK only when all saved.
        /// </summary>
        private void SaveAndClose()
        {
            try
            {
                foreach (TabPage tab in m_tabs.TabPages)
                {
                    foreach (var page in SettingsPagesIn(tab))
                    {
                        page.Save();
                    }
                }
            }
            catch (InvalidOperationException ex)
            {
                MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            DialogResult = DialogResult.OK;
            Close();
        }

        private static IEnumerable<IModuleSettingsPage> SettingsPagesIn(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                if (child is IModuleSettingsPage page)
                {
                    yield return page;
                    continue;
                }

                foreach (var nested in SettingsPagesIn(child)) yield return nested;
            }
        }
    }
}
