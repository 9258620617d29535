// Stand-in for the CAD host (not rebuilt): an assembly's bill of materials. The structured view
// has one row per distinct component of the top level (item numbers 1, 2, ... in occurrence
// order); the parts-only view one row per distinct part at any depth. Row objects are kept, so the
// same component gives the same row.
using Inventor;

namespace Host
{
    public partial class BOM : Inventor.BOM
    {
        private readonly AssemblyComponentDefinition m_definition;
        private readonly BOMView m_structured;
        private readonly BOMView m_partsOnly;

        internal BOM(AssemblyComponentDefinition definition)
        {
            m_definition = definition;
            m_structured = new BOMView(this, BOMViewTypeEnum.kStructuredBOMViewType, "Structured");
            m_partsOnly = new BOMView(this, BOMViewTypeEnum.kPartsOnlyBOMViewType, "Parts Only");
        }

        internal AssemblyComponentDefinition Definition => m_definition;

        /// <summary>
        /// This stub always returns false, whereas Inventor's BOM.RequiresUpdate reports whether
        /// the bill of materials is out of date and must be updated.
        /// </summary>
        public bool RequiresUpdate => false;

        /// <summary>
        /// This stub stores the flag but never reads it: the structured view always lists only
        /// top-level components, whereas Inventor lists every level when the flag is false.
        /// </summary>
        public bool StructuredViewFirstLevelOnly { get; set; }

        public bool StructuredViewEnabled { get; set; }

        public bool PartsOnlyViewEnabled { get; set; }

        /// <summary>Only the enabled views are listed, as in the host.</summary>
        public Inventor.BOMViews BOMViews
        {
            get
            {
                List<BOMView> views = new List<BOMView>();
                if (StructuredViewEnabled)
                {
                    views.Add(m_structured);
                }

                if (PartsOnlyViewEnabled)
                {
                    views.Add(m_partsOnly);
                }

                return new BOMViews(views);
            }
        }

        /// <summary>The distinct documents of a view, in first-occurrence order.</summary>
        internal List<Document> Components(BOMViewTypeEnum type)
        {
            List<Document> result = new List<Document>();
            void Walk(AssemblyComponentDefinition definition)
            {
                foreach (ComponentOccurrence occurrence in definition.HostOccurrences.Items)
                {
                    // Here every subassembly is walked and every occurrence is listed whatever its
                    // BOM structure, whereas Inventor leaves components whose structure is
                    // reference out of its BOM views.
                    if (type == BOMViewTypeEnum.kPartsOnlyBOMViewType && occurrence.ReferencedDocument is AssemblyDocument sub)
                    {
                        Walk(sub.HostDefinition);
                    }
                    else if (!result.Contains(occurrence.ReferencedDocument))
                    {
                        result.Add(occurrence.ReferencedDocument);
                    }
                }
            }

            Walk(m_definition);
            return result;
        }

        internal int QuantityOf(Document document, BOMViewTypeEnum type)
        {
            int Count(AssemblyComponentDefinition definition)
            {
                int total = 0;
                foreach (ComponentOccurrence occurrence in definition.HostOccurrences.Items)
                {
                    if (ReferenceEquals(occurrence.ReferencedDocument, document))
                    {
                        total++;
                    }
                    else if (type == BOMViewTypeEnum.kPartsOnlyBOMViewType && occurrence.ReferencedDocument is AssemblyDocument sub)
                    {
                        total += Count(sub.HostDefinition);
                    }
                }

                return total;
            }

            return Count(m_definition);
        }
    }

    public partial class BOMViews : HostCollection<BOMView>, Inventor.BOMViews
    {
        internal BOMViews(IEnumerable<BOMView> views)
        {
            m_items.AddRange(views);
        }

        protected override string NameOf(BOMView item) => item.Name;

        public Inventor.BOMView this[object Index] => ItemAt(Index);
    }

    public partial class BOMView : Inventor.BOMView
    {
        private readonly BOM m_bom;
        private readonly Dictionary<Document, BOMRow> m_rows = new Dictionary<Document, BOMRow>();

        internal BOMView(BOM bom, BOMViewTypeEnum type, string name)
        {
            m_bom = bom;
            ViewType = type;
            Name = name;
        }

        public string Name { get; }

        public BOMViewTypeEnum ViewType { get; }

        public List<BOMRow> HostRows
        {
            get
            {
                List<BOMRow> rows = new List<BOMRow>();
                int number = 1;
                foreach (Document document in m_bom.Components(ViewType))
                {
                    if (!m_rows.TryGetValue(document, out BOMRow row))
                    {
                        row = new BOMRow(document);
                        m_rows.Add(document, row);
                    }

                    row.Number = number++;
                    rows.Add(row);
                }

                return rows;
            }
        }

        public Inventor.BOMRowsEnumerator BOMRows => new BOMRowsEnumerator(HostRows);
    }

    public partial class BOMRowsEnumerator : HostCollection<BOMRow>, Inventor.BOMRowsEnumerator
    {
        internal BOMRowsEnumerator(IEnumerable<BOMRow> rows)
        {
            m_items.AddRange(rows);
        }

        public Inventor.BOMRow this[int Index] => ItemAt(Index);
    }

    public partial class BOMRow : Inventor.BOMRow
    {
        internal BOMRow(Document document)
        {
            HostDocument = document;
        }

        public Document HostDocument { get; }

        internal int Number { get; set; }

        public object ItemNumber => Number.ToString(System.Globalization.CultureInfo.InvariantCulture);

        public ComponentDefinition HostDefinition => HostDocument switch
        {
            PartDocument part => part.HostDefinition,
            AssemblyDocument assembly => assembly.HostDefinition,
            _ => null,
        };

        public Inventor.ComponentDefinitionsEnumerator ComponentDefinitions => new ComponentDefinitionsEnumerator(new[] { HostDefinition }.Where(d => d != null));
    }

    public partial class ComponentDefinitionsEnumerator : HostCollection<ComponentDefinition>, Inventor.ComponentDefinitionsEnumerator
    {
        internal ComponentDefinitionsEnumerator(IEnumerable<ComponentDefinition> definitions)
        {
            m_items.AddRange(definitions);
        }

        public Inventor.ComponentDefinition this[int Index] => ItemAt(Index);
    }
}
