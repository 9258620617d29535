/*
 * Round-trips a tools configuration through ToolsConfigStore in a temporary HOME, then checks that
 * a truncated file loads as defaults instead of throwing.
 */
using ToolsModule;
using Xunit;

namespace PropertyTools.Tests
{
    public class ToolsConfigStoreTests
    {
        [Fact]
        public void Load_GivesBackWhatSaveWrote_AndDefaultsForABrokenFile()
        {
            using (var home = new TestHome())
            {
                string path = Path.Combine(home.Path, "Tools_config.xml");
                var config = new ToolsModuleConfiguration();
                config.ExportPng.WidthPixels = 1234;
                config.AutoSize.UpdateOnSaveMode = AutoSizeUpdateOnSaveMode.OnEverySave;
                ToolsConfigStore.Save(config, path);

                var loaded = ToolsConfigStore.Load(path);
                Assert.Equal(1234, loaded.ExportPng.WidthPixels);
                Assert.Equal(AutoSizeUpdateOnSaveMode.OnEverySave, loaded.AutoSize.UpdateOnSaveMode);

                // Unclosed elements make the XML unreadable; the expected width comes from a fresh
                // configuration, so the test doesn't depend on the default's number.
                File.WriteAllText(path, "<ToolsModuleConfiguration><ExportPng>");
                Assert.Equal(new ToolsModuleConfiguration().ExportPng.WidthPixels, ToolsConfigStore.Load(path).ExportPng.WidthPixels);
            }
        }
    }
}
