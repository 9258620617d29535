// Stand-in for the CAD host (not rebuilt): a document's property sets. Every document has the
// four standard sets; a set is found by its name, display name or internal name, a property by
// its name, display name or 1-based index. Values keep their .NET type (string,
// double, int, bool, DateTime) and are written to the document file as "name:type=value".
using System.Globalization;

namespace Host
{
    public partial class PropertySets : HostCollection<PropertySet>, Inventor.PropertySets
    {
        public const string SummaryInformation = "Inventor Summary Information";
        public const string DocumentSummaryInformation = "Inventor Document Summary Information";
        public const string DesignTrackingProperties = "Design Tracking Properties";
        public const string UserDefinedProperties = "Inventor User Defined Properties";

        private readonly Document m_document;

        internal PropertySets(Document document)
        {
            m_document = document;
            DateTime now = DateTime.Now;
            // These sets hold only some of Inventor's built-in properties. A name that Inventor
            // has but these lists lack gives null from FindByName and an error from Find.
            m_items.Add(new PropertySet(this, SummaryInformation, "Summary Information", "{F29F85E0-4FF9-1068-AB91-08002B27B3D9}",
                ("Title", 2, ""), ("Subject", 3, ""), ("Author", 4, System.Environment.UserName), ("Keywords", 5, ""),
                ("Comments", 6, ""), ("Last Saved By", 8, ""), ("Revision Number", 9, "")));
            m_items.Add(new PropertySet(this, DocumentSummaryInformation, "Document Summary Information", "{D5CDD502-2E9C-101B-9397-08002B2CF9AE}",
                ("Category", 2, ""), ("Manager", 14, ""), ("Company", 15, "")));
            m_items.Add(new PropertySet(this, DesignTrackingProperties, "Project", "{32853F0F-3444-11D1-9E93-0060B03C1CA6}",
                ("Creation Time", 4, now), ("Part Number", 5, ""), ("Project", 7, ""), ("Cost Center", 9, ""),
                ("Checked By", 10, ""), ("Date Checked", 11, new DateTime(1601, 1, 1)), ("Engr Approved By", 12, ""),
                ("User Status", 17, ""), ("Material", 20, ""), ("Catalog Web Link", 23, ""), ("Description", 29, ""),
                ("Vendor", 30, ""), ("Document SubType Name", 32, ""), ("Mfg Approved By", 34, ""), ("Cost", 36, 0.0),
                ("Standard", 37, ""), ("Design Status", 40, 1), ("Designer", 41, System.Environment.UserName), ("Engineer", 42, ""),
                ("Authority", 43, ""), ("Stock Number", 55, ""), ("Categories", 56, ""), ("Mass", 58, 0.0),
                ("SurfaceArea", 59, 0.0), ("Volume", 60, 0.0), ("Density", 61, 0.0)));
            m_items.Add(new PropertySet(this, UserDefinedProperties, "Custom", "{D5CDD505-2E9C-101B-9397-08002B2CF9AE}"));
        }

        public Document Document => m_document;


        protected override string NameOf(PropertySet item) => item.Name;

        public Inventor.PropertySet this[object Index] => Find(Index);

        public PropertySet Find(object index)
        {
            if (index is string name)
            {
                PropertySet found = m_items.FirstOrDefault(s => s.Name == name || s.DisplayName == name
                    || string.Equals(s.InternalName, name, StringComparison.OrdinalIgnoreCase));
                return found ?? throw HostErrors.InvalidArgument("No property set named '" + name + "'.");
            }

            return ItemAt(index);
        }

        internal void Load(HostFileSection section)
        {
            PropertySet set = m_items.FirstOrDefault(s => s.Name == section.Name || s.DisplayName == section.Name);
            if (set == null)
            {
                set = new PropertySet(this, section.Name, section.Name, section["@internal"] ?? Guid.NewGuid().ToString("B").ToUpperInvariant());
                m_items.Add(set);
            }

            foreach (KeyValuePair<string, string> entry in section.Entries)
            {
                if (entry.Key.StartsWith("@", StringComparison.Ordinal))
                {
                    continue;
                }

                object value = Property.ParseStored(entry.Key, entry.Value, out string name);
                Property property = set.FindByName(name);
                if (property == null)
                {
                    set.AddProperty(name, value, set.NextPropId());
                }
                else
                {
                    property.SetStoredValue(value);
                }
            }
        }

        internal void Store(HostFile file)
        {
            foreach (PropertySet set in m_items)
            {
                HostFileSection section = file.Add("propertyset", set.Name);
                section.Set("@internal", set.InternalName);
                foreach (Property property in set.Items)
                {
                    section.Entries.Add(property.ToStored());
                }
            }
        }
    }

    public partial class PropertySet : HostCollection<Property>, Inventor.PropertySet
    {
        private readonly PropertySets m_parent;

        internal PropertySet(PropertySets parent, string name, string displayName, string internalName, params (string Name, int Id, object Value)[] properties)
        {
            m_parent = parent;
            Name = name;
            DisplayName = displayName;
            InternalName = internalName;
            foreach ((string propertyName, int id, object value) in properties)
            {
                AddProperty(propertyName, value, id);
            }
        }

        public string Name { get; }

        public string DisplayName { get; }

        public string InternalName { get; }


        public Document Document => m_parent.Document;

        protected override string NameOf(Property item) => item.Name;

        public Inventor.Property this[object Index] => Find(Index);

        public Property Find(object index)
        {
            if (index is string name)
            {
                return FindByName(name) ?? throw HostErrors.InvalidArgument("No property named '" + name + "' in " + Name + ".");
            }

            return ItemAt(index);
        }

        internal Property FindByName(string name) => m_items.FirstOrDefault(p => p.Name == name) ?? m_items.FirstOrDefault(p => p.DisplayName == name);

        internal int NextPropId() => Math.Max(1, m_items.Count == 0 ? 2 : m_items.Max(p => p.PropId) + 1);

        /// <summary>Adds a property (the user-defined set takes any; value first, as the host's Add).</summary>
        public Inventor.Property Add(object PropValue, object Name = null, object PropId = null)
        {
            string name = HostErrors.IsMissing(Name) ? null : Name.ToString();
            if (string.IsNullOrEmpty(name))
            {
                throw HostErrors.InvalidArgument("A property needs a name.");
            }

            if (FindByName(name) != null)
            {
                throw HostErrors.Fail("A property named '" + name + "' exists in " + this.Name + ".");
            }

            int id = HostErrors.IsMissing(PropId) ? NextPropId() : Convert.ToInt32(PropId, CultureInfo.InvariantCulture);
            Property property = AddProperty(name, PropValue, id);
            Document.Change();
            return property;
        }

        internal Property AddProperty(string name, object value, int id)
        {
            Property property = new Property(this, name, id, value);
            m_items.Add(property);
            return property;
        }

        internal void RemoveProperty(Property property)
        {
            m_items.Remove(property);
            Document.Change();
        }
    }

    public partial class Property : Inventor.Property
    {
        private readonly PropertySet m_parent;
        private object m_value;

        internal Property(PropertySet parent, string name, int id, object value)
        {
            m_parent = parent;
            Name = name;
            // DisplayName is always the same as Name here. Inventor gives built-in properties a
            // localized display name that need not match Name.
            DisplayName = name;
            PropId = id;
            m_value = value ?? "";
        }

        public string Name { get; }

        public string DisplayName { get; }

        public int PropId { get; }


        /// <summary>Computes the value instead of keeping it (an assembly's mass).</summary>
        internal Func<object> Provider { get; set; }

        public object Value
        {
            get => Provider != null ? Provider() : m_value;
            set
            {
                if (value == null)
                {
                    throw HostErrors.InvalidArgument("A property value cannot be empty.");
                }

                m_parent.Document.Change(() => m_value = value);
            }
        }

        public object Expression
        {
            get => m_value is string text && text.StartsWith("=", StringComparison.Ordinal) ? text : HostFile.Format(m_value);
            set => Value = value;
        }

        public void Delete()
        {
            if (m_parent.Name != PropertySets.UserDefinedProperties)
            {
                throw HostErrors.Fail("Only user-defined properties can be deleted.");
            }

            m_parent.RemoveProperty(this);
        }

        internal void SetStoredValue(object value) => m_value = value;

        internal KeyValuePair<string, string> ToStored()
        {
            string type = m_value switch
            {
                double _ => ":double",
                float _ => ":double",
                int _ => ":int",
                bool _ => ":bool",
                DateTime _ => ":date",
                _ => "",
            };
            return new KeyValuePair<string, string>(Name + type, HostFile.Format(m_value) ?? "");
        }

        internal static object ParseStored(string key, string text, out string name)
        {
            int colon = key.LastIndexOf(':');
            string type = colon > 0 ? key.Substring(colon + 1) : "";
            name = key;
            switch (type)
            {
                case "double":
                    name = key.Substring(0, colon);
                    return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
                case "int":
                    name = key.Substring(0, colon);
                    return int.Parse(text, CultureInfo.InvariantCulture);
                case "bool":
                    name = key.Substring(0, colon);
                    return text == "true";
                case "date":
                    name = key.Substring(0, colon);
                    return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                default:
                    return text;
            }
        }
    }
}
