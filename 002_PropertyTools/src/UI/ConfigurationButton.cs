/*
 * The Configuration button: opens the add-in's settings dialog with the loaded modules' pages, on a
 * given page when asked through ExecuteInternal, and after OK reloads the module buttons and
 * refreshes the panel.
 */
using PropertyTools.Utilities;

namespace PropertyTools.UI
{
    internal sealed class ConfigurationButton : AddInButton
    {
        private readonly Modules.ModuleLoader m_moduleLoader;
        private readonly PropertyPanelManager m_propertyPanelManager;
        private readonly Action m_reloadModuleButtons;

        public ConfigurationButton(Inventor.Application application, string clientId, Modules.ModuleLoader moduleLoader, PropertyPanelManager propertyPanelManager, Action reloadModuleButtons = null)
            : base(application, clientId, "Configuration", "PropertyTools.Configuration", "Opens the property tools settings.", "Configuration")
        {
            m_moduleLoader = moduleLoader;
            m_propertyPanelManager = propertyPanelManager;
            m_reloadModuleButtons = reloadModuleButtons;
        }

        protected override void Execute()
        {
            ExecuteInternal(null);
        }

        /// <summary>Opens the settings dialog on the named page, or on its first page for null.</summary>
        internal void ExecuteInternal(string pageName)
        {
            PropertyToolsLog.Write("ConfigurationButton", $"Settings requested; page={pageName ?? "(first)"}");
            // The panel reads the saved configuration again on its refresh.
            if (SettingsDialog.ShowSettings(null, m_moduleLoader.Modules, pageName))
            {
                m_reloadModuleButtons?.Invoke();
                m_propertyPanelManager?.RequestRefresh(applyTheme: false, resetSelection: false);
            }
        }
    }
}
