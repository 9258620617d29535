/*
 * The About button: shows the About dialog with the licence state.
 */
using PropertyTools.Configuration;

namespace PropertyTools.UI
{
    internal sealed class AboutButton : AddInButton
    {
        public AboutButton(Inventor.Application application, string clientId)
            : base(application, clientId, "About", "PropertyTools.About", "Shows version and licence information.", "About")
        {
        }

        protected override void Execute()
        {
            AboutDialog.ShowAbout(
                null,
                Path.GetDirectoryName(typeof(AboutButton).Assembly.Location),
                PropertyToolsConfigurationStore.ConfigDirectory);
        }
    }
}
