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
                File.WriteAllText(PropertyToolsConfigurationStore.ConfigFilePath,
                    "<Config><DocCategory><Categories><Category Name=\"Drawings\"/></Categories></DocCategory></Config>");
                var module = new PageModule();

                using (var dialog = new SettingsDialog(new[] { module }, "pages"))
                {
                    dialog.Show();
                    Assert.Equal("Pages", dialog.Controls.OfType<TabControl>().Single().SelectedTab.Text);
                    ((Button)dialog.AcceptButton).PerformClick();
                    Assert.Equal(DialogResult.OK, dialog.DialogResult);
                }

                Assert.Equal("Drawings", Assert.Single(module.Page.Categories).Name);
                Assert.Equal(1, module.Page.Saves);
            }
        }

        [Fact]
        public void Ok_SavesAPropertyAddedOnThePropertiesPage()
        {
            using (var home = new TestHome())
            {
                using (var dialog = new SettingsDialog(Array.Empty<IPropertyToolsModule>(), SettingsDialog.PropertiesPageName))
                {
                    dialog.Show();
                    var name = dialog.Controls.Find("NewPropertyName", true).Single();
                    name.Text = "Material";
                    name.Parent.Controls.OfType<Button>().Single(b => b.Text == "Add").PerformClick();
                    ((Button)dialog.AcceptButton).PerformClick();
                }

                var property = Assert.Single(PropertyToolsConfigurationStore.Load().Properties);
                Assert.Equal("Material", property.Name);
            }
        }

        private sealed class SavingPage : UserControl, IModuleSettingsPage
        {
            public IReadOnlyList<DocumentCategoryDefinition> Categories { get; private set; }
            public int Saves { get; private set; }
            public void SetCategories(IReadOnlyList<DocumentCategoryDefinition> categories) => Categories = categories;
            public void Save() => Saves++;
        }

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
