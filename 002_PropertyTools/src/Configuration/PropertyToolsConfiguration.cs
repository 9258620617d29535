/*
 * The add-in's main configuration, kept as XML in the configuration folder (Flow_config.xml, the file
 * whose DocCategory/Categories/Category elements the drawing module also reads): logging settings and
 * the document categories with their rules.
 */
using System.Xml.Linq;

namespace PropertyTools.Configuration
{
    /// <summary>The main configuration file's contents.</summary>
    public class PropertyToolsConfiguration
    {
        /// <summary>When false, only WriteAlways reaches the log file.</summary>
        public bool LoggingEnabled { get; set; } = true;

        public List<DocumentCategoryDefinition> Categories { get; set; } = new List<DocumentCategoryDefinition>();
    }

    /// <summary>A document category: its name, sort order and the rules a document must all match.</summary>
    public class DocumentCategoryDefinition
    {
        public string Name { get; set; } = string.Empty;
        public int? SortOrder { get; set; }
        public List<DocumentCategoryRule> Rules { get; set; } = new List<DocumentCategoryRule>();
    }

    /// <summary>One rule of a category, as a Rule element's attributes.</summary>
    public class DocumentCategoryRule
    {
        public string SourceType { get; set; } = string.Empty;
        public string PropertyName { get; set; } = string.Empty;
        public string Operator { get; set; } = string.Empty;
        public string Value { get; set; } = string.Empty;
    }

    /// <summary>Reads and writes the main configuration file in the add-in's configuration folder.</summary>
    public static class PropertyToolsConfigurationStore
    {
        public const string ConfigFileName = "Flow_config.xml";

        /// <summary>The add-in's configuration folder under the user's application data.</summary>
        public static string ConfigDirectory =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PropertyTools");

        public static string ConfigFilePath => Path.Combine(ConfigDirectory, ConfigFileName);

        /// <summary>Loads the file; a missing file gives the defaults. XmlException and IO errors propagate.</summary>
        public static PropertyToolsConfiguration Load()
        {
            var config = new PropertyToolsConfiguration();
            if (!File.Exists(ConfigFilePath)) return config;

            var root = XDocument.Load(ConfigFilePath).Root;
            var logging = root?.Element("Logging");
            if (logging != null && bool.TryParse((string)logging.Attribute("Enabled"), out var enabled))
                config.LoggingEnabled = enabled;

            foreach (var category in root?.Element("DocCategory")?.Element("Categories")?.Elements("Category") ?? Enumerable.Empty<XElement>())
            {
                config.Categories.Add(new DocumentCategoryDefinition
                {
                    Name = (string)category.Attribute("Name") ?? string.Empty,
                    SortOrder = (int?)category.Attribute("SortOrder"),
                    Rules = category.Elements("Rule").Select(rule => new DocumentCategoryRule
                    {
                        SourceType = (string)rule.Attribute("SourceType") ?? string.Empty,
                        PropertyName = (string)rule.Attribute("PropertyName") ?? string.Empty,
                        Operator = (string)rule.Attribute("Operator") ?? string.Empty,
                        Value = (string)rule.Attribute("Value") ?? string.Empty,
                    }).ToList(),
                });
            }

            return config;
        }
    }
}
