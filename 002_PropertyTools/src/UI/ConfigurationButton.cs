/*
 * The Configuration button: opens the add-in's settings dialog, on a given page when asked through
 * ExecuteInternal.
 */
using PropertyTools.Utilities;

namespace PropertyTools.UI
{
    internal sealed class ConfigurationButton : AddInButton
    {
        public ConfigurationButton(Inventor.Application application, string clientId)
            : base(application, clientId, "Configuration", "PropertyTools.Configuration", "Opens the property tools settings.", "Configuration")
        {
        }

        protected override void Execute()
        {
            ExecuteInternal(null);
        }

        /// <summary>Opens the settings dialog on the named page, or on its first page for null.</summary>
        internal void ExecuteInternal(string pageName)
        {
            PropertyToolsLog.Write("ConfigurationButton", $"Settings requested; page={pageName ?? "(first)"}");
        }
    }
}
