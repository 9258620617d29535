/*
 * Exercises the add-in end to end: it copies the drawing module into a Modules folder beside the
 * add-in, loads and readies it, checks the add-in's ribbon tab, then drives document events and
 * reads the log after quitting. LoadWithModule must run before any ribbon query. Quit must come
 * before the log is read, because the asserted teardown lines are written during Quit.
 */
using Inventor;
using PropertyTools.UI;
using PropertyTools.Utilities;
using Xunit;

namespace PropertyTools.Tests
{
    public class StartTests
    {
        /// <summary>The internal names of the controls on the add-in's tab of one of the host's ribbons.</summary>
        internal static List<string> AddInControls(Host.Application application, string ribbon) =>
            application.HostUserInterfaceManager.HostRibbons.Find(ribbon).HostTabs
                .Cast<Host.RibbonTab>()
                .Where(tab => tab.InternalName == RibbonSetup.TabInternalName)
                .SelectMany(tab => tab.HostPanels.Cast<Host.RibbonPanel>())
                .SelectMany(panel => panel.HostControls.Cast<Host.CommandControl>())
                .Select(control => control.InternalName)
                .ToList();

        /// <summary>Loads and readies the add-in with a module in Modules/folder beside it, as the build lays it out.</summary>
        internal static Host.AddInHost LoadWithModule(Host.Application application, Type module, string folder)
        {
            string addInDirectory = Path.GetDirectoryName(typeof(AddInServer).Assembly.Location);
            string moduleDirectory = Directory.CreateDirectory(Path.Combine(addInDirectory, "Modules", folder)).FullName;
            // Overwrite is on because the add-in directory sits beside the test assembly, outside
            // the per-test HOME, so a copy from an earlier run can already be there.
            File.Copy(module.Assembly.Location, Path.Combine(moduleDirectory, Path.GetFileName(module.Assembly.Location)), true);
            Host.AddInHost addIn = Host.AddInHost.Load(application, addInDirectory);
            addIn.Ready();
            return addIn;
        }

        [Fact]
        public void Activate_BuildsTheRibbon_FoldsABurstIntoOneRefresh_AndQuitTearsDownOnce()
        {
            // Points HOME and XDG_CONFIG_HOME at a fresh temporary folder for the whole test and
            // restores them on dispose.
            using (new TestHome())
            {
                var application = new Host.Application();
                Host.AddInHost addIn = LoadWithModule(application, typeof(DrawingModule.DrawingModule), "Drawing");
                Host.Document part = null;
                try
                {
                    List<string> controls = AddInControls(application, "Drawing");
                    Assert.Contains("PropertyTools.Configuration", controls);
                    Assert.Contains(PropertyPanelManager.ToggleButtonInternalName, controls);
                    Assert.Contains("PropertyTools.PropertyCopy", controls);
                    Assert.Contains(controls, name => name.StartsWith("Drawing", StringComparison.Ordinal));
                    // Assert.Equal compares the lists in order, so after a reset the add-in must
                    // rebuild the same controls in the same order.
                    application.HostUserInterfaceManager.ResetRibbon();
                    Assert.Equal(controls, AddInControls(application, "Drawing"));

                    part = application.HostDocuments.AddDocument(DocumentTypeEnum.kPartDocumentObject);
                    // Three changes in a row form the burst; the log check expects all three as
                    // suppressed requests, folded into a single deferred refresh.
                    for (int i = 0; i < 3; i++)
                    {
                        application.HostApplicationEvents.RaiseDocumentChange(part, EventTimingEnum.kAfter, default(CommandTypesEnum));
                    }

                    application.HostApplicationEvents.RaiseSaveDocument(part, EventTimingEnum.kAfter);
                    // Pumps Windows Forms messages for about 3.5 seconds so work deferred onto
                    // this thread can run before Quit.
                    DateTime until = DateTime.UtcNow.AddSeconds(3.5);
                    while (DateTime.UtcNow < until)
                    {
                        System.Windows.Forms.Application.DoEvents();
                        Thread.Sleep(20);
                    }
                }
                finally
                {
                    // In finally so the add-in is torn down even when an assertion above fails.
                    addIn.Quit();
                }

                string log = File.ReadAllText(PropertyToolsLog.LogFilePath);
                Assert.Contains("Module loaded: ", log);
                Assert.Contains("OnActivateDocument kAfter; document=" + part.DisplayName, log);
                Assert.Contains("deferredDocumentActivityRefreshes=1; suppressedSaveRefreshRequests=1; suppressedDocumentChangeRefreshRequests=3", log);
                // Exactly one match, so teardown must start once.
                Assert.Single(System.Text.RegularExpressions.Regex.Matches(log, "Shutdown teardown started").Cast<object>());
                Assert.Contains("Shutdown teardown completed.", log);
            }
        }
    }
}
