/*
 * Checks the settings dialog and how its OK reaches module pages, the saved configuration, the
 * panel and the ribbon. One test gives the dialog a stub module whose page counts saves. The other
 * two open the dialog modally through the add-in's configuration button or ribbon control. Because
 * the call that shows it returns only when it closes, a WinForms timer fills in and accepts the
 * dialog once it is open.
 */
using System.Windows.Forms;
using PropertyTools.Configuration;
using PropertyTools.Modules;
using PropertyTools.UI;
using Xunit;

namespace PropertyTools.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void Ok_HandsTheCategoriesToAModulePageAndSavesIt()
        {
            using (var home = new TestHome())
            {
                Directory.CreateDirectory(PropertyToolsConfigurationStore.ConfigDirectory);
                // One category is configured so the test can check that it is handed to the page.
                File.WriteAllText(PropertyToolsConfigurationStore.ConfigFilePath,
                    "<Config><DocCategory><Categories><Category Name=\"Drawings\"/></Categories></DocCategory></Config>");
                var module = new PageModule();

                // The second argument selects the module's tab by its ModuleId, and the tab shows
                // its DisplayName, Pages.
                using (var dialog = new SettingsDialog(new[] { module }, "pages"))
                {
                    dialog.Show();
                    Assert.Equal("Pages", dialog.Controls.OfType<TabControl>().Single().SelectedTab.Text);
                    ((Button)dialog.AcceptButton).PerformClick();
                    // OK hands the configured categories to the page through SetCategories and
                    // calls Save once, as the asserts below check.
                    Assert.Equal(DialogResult.OK, dialog.DialogResult);
                }

                Assert.Equal("Drawings", Assert.Single(module.Page.Categories).Name);
                Assert.Equal(1, module.Page.Saves);
            }
        }

        [Fact]
        public void ConfigurationButton_OpensThePropertiesPage_AndThePanelShowsAnAddedPropertyAfterOk()
        {
            using (var home = new TestHome())
            using (var form = new Form())
            {
                Directory.CreateDirectory(PropertyToolsConfigurationStore.ConfigDirectory);
                File.WriteAllText(PropertyToolsConfigurationStore.ConfigFilePath,
                    "<Config><DocCategory><Categories><Category Name=\"Parts\"/></Categories></DocCategory></Config>");
                // A part is added so the panel has an active document.
                var application = new Host.Application();
                application.HostDocuments.AddDocument(Inventor.DocumentTypeEnum.kPartDocumentObject);
                var manager = new PropertyPanelManager(application, "{TEST}");
                manager.EnsureDockableWindowCreated();
                form.Controls.Add(manager.Control);
                form.Show();
                var loader = new ModuleLoader(application, "{TEST}", home.Path, null);
                var button = new ConfigurationButton(application, "{TEST}", loader, manager);

                // The dialog is modal: the timer fills and accepts it once it shows.
                string openedPage = null;
                var timer = new System.Windows.Forms.Timer { Interval = 100 };
                // Ticks until the dialog is open. Stopping the timer first keeps later ticks from
                // filling the dialog again.
                timer.Tick += (_, _) =>
                {
                    var dialog = Application.OpenForms.OfType<SettingsDialog>().SingleOrDefault();
                    if (dialog == null) return;
                    timer.Stop();
                    openedPage = dialog.Controls.OfType<TabControl>().Single().SelectedTab.Text;
                    // The name box is found by control name anywhere in the dialog, and Add is the
                    // button beside it.
                    var name = dialog.Controls.Find("NewPropertyName", true).Single();
                    name.Text = "Vendor";
                    name.Parent.Controls.OfType<Button>().Single(b => b.Text == "Add").PerformClick();
                    ((Button)dialog.AcceptButton).PerformClick();
                };
                timer.Start();
                // Returns only once the dialog is closed, so the asserts below see the timer's
                // work.
                button.ExecuteInternal(SettingsDialog.PropertiesPageName);

                Assert.Equal(SettingsDialog.PropertiesPageName, openedPage);

                // The saved configuration holds the added property and keeps the configured
                // category. The panel shows the property with no refresh call in the test.
                PropertyToolsConfiguration saved = PropertyToolsConfigurationStore.Load();
                Assert.Equal("Vendor", Assert.Single(saved.Properties).Name);
                Assert.Equal("Parts", Assert.Single(saved.Categories).Name);
                Assert.Equal("Vendor", Assert.Single(manager.Control.LoadedValues.DefinedProperties).Name);
                manager.Dispose();
                loader.Dispose();
            }
        }

        [Fact]
        public void Ok_ThatRemovesAModuleButton_TakesItOffTheRunningAddInsRibbon()
        {
            using (new TestHome())
            {
                var application = new Host.Application();
                // Loads the add-in with the tools module, whose Place from tabs button is then on
                // the assembly ribbon.
                Host.AddInHost addIn = StartTests.LoadWithModule(application, typeof(ToolsModule.ToolsModuleMain), "Tools");
                try
                {
                    Assert.Contains("Tools:Tools:PlaceFromTabs", StartTests.AddInControls(application, "Assembly"));

                    // The dialog is modal: the timer unticks Place from tabs and accepts it once it shows.
                    var timer = new System.Windows.Forms.Timer { Interval = 100 };
                    timer.Tick += (_, _) =>
                    {
                        var dialog = Application.OpenForms.OfType<SettingsDialog>().SingleOrDefault();
                        if (dialog == null) return;
                        timer.Stop();
                        ToolsTests.Find<CheckBox>(dialog, "Enable Place from tabs").Checked = false;
                        ((Button)dialog.AcceptButton).PerformClick();
                    };
                    timer.Start();
                    // Executing the configuration control opens the dialog and returns after the
                    // timer accepts it.
                    application.HostCommandManager.HostControlDefinitions["PropertyTools.Configuration"].Execute();

                    // Unticking the button and pressing OK removes it from the running add-in's
                    // ribbon without reloading.
                    Assert.DoesNotContain("Tools:Tools:PlaceFromTabs", StartTests.AddInControls(application, "Assembly"));
                }
                finally
                {
                    addIn.Quit();
                }
            }
        }

        /// <summary>
        /// Records what the dialog hands it: the categories it was given and how many times it was
        /// saved.
        /// </summary>
        private sealed class SavingPage : UserControl, IModuleSettingsPage
        {
            public IReadOnlyList<DocumentCategoryDefinition> Categories { get; private set; }
            public int Saves { get; private set; }
            public void SetCategories(IReadOnlyList<DocumentCategoryDefinition> categories) => Categories = categories;
            public void Save() => Saves++;
        }

        /// <summary>
        /// A module with no ribbon buttons whose settings page is always the same SavingPage, so
        /// the test can read what the dialog did to it.
        /// </summary>
        private sealed class PageModule : IPropertyToolsModule
        {
            public SavingPage Page { get; } = new SavingPage();
            public string ModuleId => "pages";
            public string DisplayName => "Pages";
            public void Initialize(IModuleHost host) { }
            public IReadOnlyList<ModuleButtonDescriptor> GetRibbonButtons() => Array.Empty<ModuleButtonDescriptor>();
            public Control CreateSettingsPage() => Page;
            public void Dispose() { }
        }
    }
}
