// Stand-in for the CAD host (not rebuilt): a component's BOM structure, as the property panel
// reads and sets it. Kept while the document is open (the stand-in's file does not hold it).
using Inventor;

namespace Host
{
    public abstract partial class ComponentDefinition
    {
        private BOMStructureEnum m_bomStructure = BOMStructureEnum.kNormalBOMStructure;

        public BOMStructureEnum BOMStructure
        {
            get => m_bomStructure;
            set => HostDocument.Change(() => m_bomStructure = value);
        }
    }
}
