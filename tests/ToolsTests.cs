using System.Windows.Forms;
using PropertyTools.Modules;
using ToolsModule;
using Xunit;

namespace PropertyTools.Tests
{
    public class ToolsTests
    {
        /// <summary>The add-in's side of the module contract, as far as the tools module uses it.</summary>
        internal sealed class TestModuleHost : IModuleHost
        {
            public TestModuleHost(string configDirectory, Inventor.Application app = null)
            {
                ConfigDirectory = configDirectory;
                InventorApp = app;
            }

            public string ConfigDirectory { get; }
            public Inventor.Application InventorApp { get; }
            public string GetConfigDirectory() => ConfigDirectory;
            public string GetModuleDirectory(string moduleId) => System.IO.Path.Combine(ConfigDirectory, moduleId);
            public void Log(string message, Exception exception = null) { }
            public event EventHandler<DocumentSavingEventArgs> DocumentSaving;
            public IDisposable SuppressDocumentChangeEvents() => null;
            public void RaiseSaving(Inventor.Document document) => DocumentSaving?.Invoke(this, new DocumentSavingEventArgs(document));
        }

        internal static ToolsModuleMain LoadModule(string configDirectory, ToolsModuleConfiguration config = null, Inventor.Application app = null, TestModuleHost host = null)
        {
            var module = new ToolsModuleMain();
            host ??= new TestModuleHost(configDirectory, app);
            module.Initialize(host);
            if (config != null)
                ToolsConfigStore.Save(config, module.ConfigPath);
            return module;
        }

        private static T Find<T>(Control root, string accessibleName) where T : Control =>
            root.Controls.Cast<Control>().Select(c => c is T t && t.AccessibleName == accessibleName ? t : Find<T>(c, accessibleName)).FirstOrDefault(c => c != null);

        [Fact]
        public void RibbonButtons_FollowTheirOptions()
        {
            using var home = new TestHome();
            var config = new ToolsModuleConfiguration();
            config.PlaceFromTabs.Enabled = false;
            config.CopyWithMates.Enabled = false;
            using var module = LoadModule(home.Path, config);

            var names = module.GetRibbonButtons().Select(b => b.Label).ToList();

            Assert.DoesNotContain("Place from tabs", names);
            Assert.DoesNotContain("Copy with mates", names);
            Assert.Contains("Export PNG", names);
            Assert.Contains("Edit with mates", names);
            Assert.Contains("AutoSize", names);
        }

        [Fact]
        public void SettingsSave_KeepsMatesOptionsAndTheStoredVaultScheme()
        {
            using var home = new TestHome();
            var config = new ToolsModuleConfiguration();
            config.CopyWithMates = new CopyWithMatesOptions { Enabled = false, InsertOffsetCentimeters = 3 };
            config.EditWithMates.Enabled = false;
            config.CreateIndependent.DefaultVaultSchemeName = "Parts";
            config.AutoSize.ParameterNameX = "LengthX";
            using var module = LoadModule(home.Path, config);

            using Control page = module.CreateSettingsPage();
            Find<CheckBox>(page, "Enable Place from tabs").Checked = false;
            ((IModuleSettingsPage)page).Save();

            var saved = ToolsConfigStore.Load(module.ConfigPath);
            Assert.False(saved.PlaceFromTabs.Enabled);
            Assert.False(saved.CopyWithMates.Enabled);
            Assert.Equal(3, saved.CopyWithMates.InsertOffsetCentimeters);
            Assert.False(saved.EditWithMates.Enabled);
            Assert.Equal("Parts", saved.CreateIndependent.DefaultVaultSchemeName);
            Assert.Equal("LengthX", saved.AutoSize.ParameterNameX);
        }

        [Fact]
        public void SettingsSave_WithoutEditsLeavesTheFileAlone()
        {
            using var home = new TestHome();
            using var module = LoadModule(home.Path);

            using Control page = module.CreateSettingsPage();
            ((IModuleSettingsPage)page).Save();

            Assert.False(File.Exists(module.ConfigPath));
        }
    }
}
