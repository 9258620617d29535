// Stand-in for the CAD host (not rebuilt): what the property panel reads and sets of a component
// and its document: the BOM structure (kept while the document is open; the stand-in's file does
// not hold it), the model states ("[modelstates]" with names=<name>,<name>... and editscope=active
// or all; none by default) and whether the document needs an update (a parameter change sets it,
// Update clears it).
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

        public Inventor.ModelStates ModelStates => HostDocument.HostModelStates;
    }

    public abstract partial class Document
    {
        public ModelStates HostModelStates { get; } = new ModelStates();

        public bool RequiresUpdate { get; set; }
    }

    public partial class ModelStates : Inventor.ModelStates
    {
        public List<string> Names { get; } = new List<string>();

        public int Count => Names.Count;

        public MemberEditScopeEnum MemberEditScope { get; set; } = MemberEditScopeEnum.kEditActiveMember;

        internal void Load(HostFile file)
        {
            HostFileSection section = file.First("modelstates");
            if (section != null)
            {
                Names.AddRange(section.Text("names").Split(',').Select(name => name.Trim()).Where(name => name.Length > 0));
                MemberEditScope = section.Text("editscope") == "all" ? MemberEditScopeEnum.kEditAllMembers : MemberEditScopeEnum.kEditActiveMember;
            }
        }

        internal void Store(HostFile file)
        {
            if (Names.Count > 0)
            {
                file.Add("modelstates").Set("names", string.Join(",", Names))
                    .Set("editscope", MemberEditScope == MemberEditScopeEnum.kEditAllMembers ? "all" : "active");
            }
        }
    }
}
