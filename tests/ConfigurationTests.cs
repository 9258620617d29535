using PropertyTools.Configuration;
using Xunit;

namespace PropertyTools.Tests
{
    public class ConfigurationTests
    {
        [Fact]
        public void Load_ReadsCategoriesAndRulesOfTheMainConfigurationFile()
        {
            using (var home = new TestHome())
            {
                Directory.CreateDirectory(PropertyToolsConfigurationStore.ConfigDirectory);
                File.WriteAllText(PropertyToolsConfigurationStore.ConfigFilePath,
                    "<Config><Logging Enabled=\"false\"/><DocCategory><Categories>" +
                    "<Category Name=\"Drawings\" SortOrder=\"2\"><Rule SourceType=\"File extension\" Value=\"idw\"/></Category>" +
                    "</Categories></DocCategory></Config>");

                var config = PropertyToolsConfigurationStore.Load();

                Assert.False(config.LoggingEnabled);
                var category = Assert.Single(config.Categories);
                Assert.Equal("Drawings", category.Name);
                Assert.Equal(2, category.SortOrder);
                Assert.Equal("idw", Assert.Single(category.Rules).Value);
            }
        }
    }
}
