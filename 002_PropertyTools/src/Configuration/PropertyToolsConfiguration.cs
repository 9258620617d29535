/*
 * The add-in's main configuration, kept as XML in the configuration folder (Flow_config.xml, the file
 * whose DocCategory/Categories/Category elements the drawing module also reads): logging settings,
 * the document categories with their rules, the property panel's properties and options.
 */
using System.Xml.Linq;

namespace PropertyTools.Configuration
{
    /// <summary>The main configuration file's contents.</summary>
    public class PropertyToolsConfiguration
    {
        /// <summary>When false, only WriteAlways reaches the log file.</summary>
        public bool LoggingEnabled { get; set; } = true;

        /// <summary>
        /// Load fills the categories from DocCategory/Categories/Category in file order. Save never
        /// writes them, so changing this list does not reach the file, while the file's own
        /// DocCategory element is kept.
        /// </summary>
        public List<DocumentCategoryDefinition> Categories { get; set; } = new List<DocumentCategoryDefinition>();

        /// <summary>The properties the property panel shows, in order (Properties/Property elements).</summary>
        public List<PropertyDefinition> Properties { get; set; } = new List<PropertyDefinition>();

        /// <summary>Group headers of the panel, in order (Properties/Group elements).</summary>
        public List<PropertyGroupDefinition> PropertyGroups { get; set; } = new List<PropertyGroupDefinition>();

        /// <summary>The panel's own options (the PropertyPanel element).</summary>
        public PropertyPanelOptions PanelOptions { get; set; } = new PropertyPanelOptions();

        /// <summary>Address of the feature-flag service (RemoteSwitch element, Url attribute); empty = no evaluation.</summary>
        public string RemoteSwitchUrl { get; set; } = string.Empty;

        /// <summary>Path of a branded About text (Branding element, AboutPath attribute), as written; blank when not set.</summary>
        public string BrandingAboutPath { get; set; } = string.Empty;
    }

    /// <summary>
    /// One property the panel shows: an iProperty found by Name in any property set of the
    /// target (a missing one is created among the custom properties on apply), or a special
    /// entry such as "¤ Physical Mass". Type is Text, Number, Date or YesNo.
    /// </summary>
    public class PropertyDefinition
    {
        /// <summary>
        /// When the Id attribute is missing, LoadProperties uses the position in the list, counting
        /// from 1.
        /// </summary>
        public int Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public string DisplayName { get; set; } = string.Empty;
        /// <summary>
        /// Type is "Text" when the attribute is missing on load, and Save writes "Text" when it is
        /// null.
        /// </summary>
        public string Type { get; set; } = "Text";
        public string Group { get; set; } = string.Empty;
        public bool Mandatory { get; set; }
        /// <summary>
        /// Missing attributes load as AllowBlank true and Mandatory false, the same as these
        /// defaults.
        /// </summary>
        public bool AllowBlank { get; set; } = true;
        public bool ReadOnly { get; set; }
        public string Tooltip { get; set; } = string.Empty;
        /// <summary>Only values of the list are accepted.</summary>
        public bool ListOnly { get; set; }
        /// <summary>
        /// The list is flat. Grouping comes from each item's IsCategory and ParentId, read from the
        /// Category and Parent attributes.
        /// </summary>
        public List<PropertyListItem> ListItems { get; set; } = new List<PropertyListItem>();
        /// <summary>The property whose value picks one of LinkedLists through LinkedListMappings.</summary>
        public string LinkedListPropertyName { get; set; } = string.Empty;
        public List<PropertyLinkedList> LinkedLists { get; set; } = new List<PropertyLinkedList>();
        public List<PropertyLinkedListMapping> LinkedListMappings { get; set; } = new List<PropertyLinkedListMapping>();
    }

    /// <summary>A list entry; a category groups the entries whose ParentId is its Id.</summary>
    public class PropertyListItem
    {
        public int Id { get; set; }
        public string Value { get; set; } = string.Empty;
        public bool IsCategory { get; set; }
        /// <summary>
        /// Null when the Parent attribute is missing; SaveItem then writes no Parent attribute, so
        /// an item without a parent stays that way through a round trip.
        /// </summary>
        public int? ParentId { get; set; }
    }

    public class PropertyLinkedList
    {
        /// <summary>
        /// A missing Id attribute loads as 0.
        /// </summary>
        public int Id { get; set; }
        public bool ListOnly { get; set; }
        public List<PropertyListItem> Items { get; set; } = new List<PropertyListItem>();
    }

    /// <summary>When the linked property holds Value, the list with ListId is offered.</summary>
    public class PropertyLinkedListMapping
    {
        public string Value { get; set; } = string.Empty;
        /// <summary>
        /// Null when the Link element has no ListId attribute; Save then writes no ListId
        /// attribute.
        /// </summary>
        public int? ListId { get; set; }
    }

    public class PropertyGroupDefinition
    {
        public string Name { get; set; } = string.Empty;
        public bool CollapsedByDefault { get; set; }
    }

    /// <summary>The panel's options as its menu sets them; RelaxMandatory* name a MandatoryRelaxMode.</summary>
    public class PropertyPanelOptions
    {
        /// <summary>
        /// 0 unless the PropertyPanel element sets it.
        /// </summary>
        public int LabelColumnWidth { get; set; }
        public int PreviewSize { get; set; } = 200;
        public bool ShowDocumentCategory { get; set; }
        public bool HideScrollbar { get; set; } = true;
        public bool ApplyPropertiesAutomatically { get; set; }
        public bool AllowScrollWheelInLists { get; set; }
        public bool UseScopePill { get; set; } = true;
        public bool UseCategoryColorsForScopePill { get; set; } = true;
        public bool AllowEditingReadOnlyFiles { get; set; } = true;
        public string RelaxMandatoryOnMultiSelect { get; set; } = "RelaxWithDialog";
        public string RelaxMandatoryOnSingleComponent { get; set; } = "AlwaysEnforced";
    }

    /// <summary>A document category: its name, sort order and the rules a document must all match.</summary>
    public class DocumentCategoryDefinition
    {
        public string Name { get; set; } = string.Empty;
        /// <summary>
        /// Null when the SortOrder attribute is missing. Text that is not a number makes the int?
        /// cast throw FormatException out of Load.
        /// </summary>
        public int? SortOrder { get; set; }
        public List<DocumentCategoryRule> Rules { get; set; } = new List<DocumentCategoryRule>();
    }

    /// <summary>One rule of a category, as a Rule element's attributes.</summary>
    public class DocumentCategoryRule
    {
        /// <summary>
        /// Each of the four rule fields is empty when its attribute is missing.
        /// </summary>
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

        /// <summary>
        /// This path is built from ConfigDirectory on every read; Load and Save both use it.
        /// </summary>
        public static string ConfigFilePath => Path.Combine(ConfigDirectory, ConfigFileName);

        /// <summary>Loads the file; a missing file gives the defaults. XmlException and IO errors propagate.</summary>
        public static PropertyToolsConfiguration Load()
        {
            // Every value keeps the default of its class unless the file sets it.
            var config = new PropertyToolsConfiguration();
            // A missing file is not an error: the defaults come back and nothing is created.
            if (!File.Exists(ConfigFilePath)) return config;

            var root = XDocument.Load(ConfigFilePath).Root;
            var logging = root?.Element("Logging");
            // Only text that bool.TryParse accepts ("true" or "false", in any case) changes the
            // setting. A missing or unparsable attribute keeps the default true.
            if (logging != null && bool.TryParse((string)logging.Attribute("Enabled"), out var enabled))
                config.LoggingEnabled = enabled;
            // A missing element or attribute gives an empty string rather than null, so callers
            // only need to test for blank.
            config.RemoteSwitchUrl = (string)root?.Element("RemoteSwitch")?.Attribute("Url") ?? string.Empty;
            config.BrandingAboutPath = (string)root?.Element("Branding")?.Attribute("AboutPath") ?? string.Empty;

            // Only Category elements under DocCategory/Categories are read. A missing level
            // anywhere on that path gives no categories.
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

            // Groups, properties and panel options are read by LoadProperties after the
            // categories.
            LoadProperties(root, config);
            return config;
        }

        /// <summary>
        /// Writes the Logging, Properties and PropertyPanel elements into the file and keeps every
        /// other element as it is.
        /// </summary>
        public static void Save(PropertyToolsConfiguration config)
        {
            // CreateDirectory does nothing when the folder already exists, so the document.Save
            // call at the end always has a folder to write into.
            Directory.CreateDirectory(ConfigDirectory);
            // The existing file is loaded so that elements Save does not write (DocCategory,
            // RemoteSwitch, Branding and any others) survive. A new file gets a Config root.
            // Categories, RemoteSwitchUrl and BrandingAboutPath are not written from config.
            XDocument document = File.Exists(ConfigFilePath) ? XDocument.Load(ConfigFilePath) : new XDocument(new XElement("Config"));
            XElement root = document.Root;
            // The element is replaced as a whole, so any other attribute on an existing Logging
            // element is lost.
            ReplaceElement(root, new XElement("Logging", new XAttribute("Enabled", config.LoggingEnabled)));
            // All Group elements are written before all Property elements. LoadProperties reads
            // each kind by name, so this order does not affect loading. A null ListId yields null
            // content, which XElement skips.
            ReplaceElement(root, new XElement("Properties",
                config.PropertyGroups.Select(group => new XElement("Group",
                    new XAttribute("Name", group.Name ?? string.Empty),
                    new XAttribute("CollapsedByDefault", group.CollapsedByDefault))),
                config.Properties.Select(property => new XElement("Property",
                    new XAttribute("Id", property.Id),
                    new XAttribute("Name", property.Name ?? string.Empty),
                    new XAttribute("DisplayName", property.DisplayName ?? string.Empty),
                    new XAttribute("Type", property.Type ?? "Text"),
                    new XAttribute("Group", property.Group ?? string.Empty),
                    new XAttribute("Mandatory", property.Mandatory),
                    new XAttribute("AllowBlank", property.AllowBlank),
                    new XAttribute("ReadOnly", property.ReadOnly),
                    new XAttribute("Tooltip", property.Tooltip ?? string.Empty),
                    new XAttribute("ListOnly", property.ListOnly),
                    new XAttribute("LinkedListProperty", property.LinkedListPropertyName ?? string.Empty),
                    property.ListItems.Select(SaveItem),
                    property.LinkedLists.Select(list => new XElement("LinkedList",
                        new XAttribute("Id", list.Id),
                        new XAttribute("ListOnly", list.ListOnly),
                        list.Items.Select(SaveItem))),
                    property.LinkedListMappings.Select(mapping => new XElement("Link",
                        new XAttribute("Value", mapping.Value ?? string.Empty),
                        mapping.ListId.HasValue ? new XAttribute("ListId", mapping.ListId.Value) : null))))));
            // A null PanelOptions writes the defaults instead of failing.
            PropertyPanelOptions options = config.PanelOptions ?? new PropertyPanelOptions();
            ReplaceElement(root, new XElement("PropertyPanel",
                new XAttribute("LabelColumnWidth", options.LabelColumnWidth),
                new XAttribute("PreviewSize", options.PreviewSize),
                new XAttribute("ShowDocumentCategory", options.ShowDocumentCategory),
                new XAttribute("HideScrollbar", options.HideScrollbar),
                new XAttribute("ApplyPropertiesAutomatically", options.ApplyPropertiesAutomatically),
                new XAttribute("AllowScrollWheelInLists", options.AllowScrollWheelInLists),
                new XAttribute("UseScopePill", options.UseScopePill),
                new XAttribute("UseCategoryColorsForScopePill", options.UseCategoryColorsForScopePill),
                new XAttribute("AllowEditingReadOnlyFiles", options.AllowEditingReadOnlyFiles),
                new XAttribute("RelaxMandatoryOnMultiSelect", options.RelaxMandatoryOnMultiSelect ?? string.Empty),
                new XAttribute("RelaxMandatoryOnSingleComponent", options.RelaxMandatoryOnSingleComponent ?? string.Empty)));
            // The whole file is rewritten, including the elements that were only carried over.
            document.Save(ConfigFilePath);
        }

        /// <summary>
        /// This also reads the panel options, so Load's result is complete only after it returns.
        /// </summary>
        private static void LoadProperties(XElement root, PropertyToolsConfiguration config)
        {
            XElement properties = root?.Element("Properties");
            // With no Properties element, both loops run over empty sequences.
            foreach (XElement group in properties?.Elements("Group") ?? Enumerable.Empty<XElement>())
            {
                config.PropertyGroups.Add(new PropertyGroupDefinition
                {
                    Name = (string)group.Attribute("Name") ?? string.Empty,
                    CollapsedByDefault = (bool?)group.Attribute("CollapsedByDefault") ?? false,
                });
            }

            foreach (XElement property in properties?.Elements("Property") ?? Enumerable.Empty<XElement>())
            {
                // The fallback Id is taken before the Add, so a third Property without an Id gets
                // 3.
                config.Properties.Add(new PropertyDefinition
                {
                    Id = (int?)property.Attribute("Id") ?? config.Properties.Count + 1,
                    Name = (string)property.Attribute("Name") ?? string.Empty,
                    DisplayName = (string)property.Attribute("DisplayName") ?? string.Empty,
                    Type = (string)property.Attribute("Type") ?? "Text",
                    Group = (string)property.Attribute("Group") ?? string.Empty,
                    Mandatory = (bool?)property.Attribute("Mandatory") ?? false,
                    AllowBlank = (bool?)property.Attribute("AllowBlank") ?? true,
                    ReadOnly = (bool?)property.Attribute("ReadOnly") ?? false,
                    Tooltip = (string)property.Attribute("Tooltip") ?? string.Empty,
                    ListOnly = (bool?)property.Attribute("ListOnly") ?? false,
                    LinkedListPropertyName = (string)property.Attribute("LinkedListProperty") ?? string.Empty,
                    ListItems = property.Elements("Item").Select(LoadItem).ToList(),
                    LinkedLists = property.Elements("LinkedList").Select(list => new PropertyLinkedList
                    {
                        Id = (int?)list.Attribute("Id") ?? 0,
                        ListOnly = (bool?)list.Attribute("ListOnly") ?? false,
                        Items = list.Elements("Item").Select(LoadItem).ToList(),
                    }).ToList(),
                    LinkedListMappings = property.Elements("Link").Select(link => new PropertyLinkedListMapping
                    {
                        Value = (string)link.Attribute("Value") ?? string.Empty,
                        ListId = (int?)link.Attribute("ListId"),
                    }).ToList(),
                });
            }

            // Without a PropertyPanel element, every option keeps its default. Each missing
            // attribute keeps the value already in options.
            XElement panel = root?.Element("PropertyPanel");
            if (panel == null) return;
            PropertyPanelOptions options = config.PanelOptions;
            // The int? and bool? casts throw FormatException on text they cannot parse;
            // LoadProperties does not catch it, so it leaves Load.
            options.LabelColumnWidth = (int?)panel.Attribute("LabelColumnWidth") ?? options.LabelColumnWidth;
            options.PreviewSize = (int?)panel.Attribute("PreviewSize") ?? options.PreviewSize;
            options.ShowDocumentCategory = (bool?)panel.Attribute("ShowDocumentCategory") ?? options.ShowDocumentCategory;
            options.HideScrollbar = (bool?)panel.Attribute("HideScrollbar") ?? options.HideScrollbar;
            options.ApplyPropertiesAutomatically = (bool?)panel.Attribute("ApplyPropertiesAutomatically") ?? options.ApplyPropertiesAutomatically;
            options.AllowScrollWheelInLists = (bool?)panel.Attribute("AllowScrollWheelInLists") ?? options.AllowScrollWheelInLists;
            options.UseScopePill = (bool?)panel.Attribute("UseScopePill") ?? options.UseScopePill;
            options.UseCategoryColorsForScopePill = (bool?)panel.Attribute("UseCategoryColorsForScopePill") ?? options.UseCategoryColorsForScopePill;
            options.AllowEditingReadOnlyFiles = (bool?)panel.Attribute("AllowEditingReadOnlyFiles") ?? options.AllowEditingReadOnlyFiles;
            options.RelaxMandatoryOnMultiSelect = (string)panel.Attribute("RelaxMandatoryOnMultiSelect") ?? options.RelaxMandatoryOnMultiSelect;
            options.RelaxMandatoryOnSingleComponent = (string)panel.Attribute("RelaxMandatoryOnSingleComponent") ?? options.RelaxMandatoryOnSingleComponent;
        }

        /// <summary>
        /// LoadItem reads the Category and Parent attributes that SaveItem writes, so items
        /// round-trip; a missing Id loads as 0.
        /// </summary>
        private static PropertyListItem LoadItem(XElement item) => new PropertyListItem
        {
            Id = (int?)item.Attribute("Id") ?? 0,
            Value = (string)item.Attribute("Value") ?? string.Empty,
            IsCategory = (bool?)item.Attribute("Category") ?? false,
            ParentId = (int?)item.Attribute("Parent"),
        };

        /// <summary>
        /// A null ParentId gives null content, which XElement skips, so no Parent attribute is
        /// written.
        /// </summary>
        private static XElement SaveItem(PropertyListItem item) => new XElement("Item",
            new XAttribute("Id", item.Id),
            new XAttribute("Value", item.Value ?? string.Empty),
            new XAttribute("Category", item.IsCategory),
            item.ParentId.HasValue ? new XAttribute("Parent", item.ParentId.Value) : null);

        /// <summary>
        /// Element returns the first element with that name, so only that one is replaced and any
        /// later duplicates stay. A missing element is appended at the end of the root.
        /// </summary>
        private static void ReplaceElement(XElement root, XElement element)
        {
            XElement existing = root.Element(element.Name);
            if (existing != null) existing.ReplaceWith(element);
            else root.Add(element);
        }
    }
}
