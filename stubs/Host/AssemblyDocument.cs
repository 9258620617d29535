// Stand-in for the CAD host (not rebuilt): an assembly document. Its file holds, besides the
// property sets, "[occurrence <name>]" sections (file, transform, grounded) and
// "[constraint <name>]" sections (type, the two occurrences, offset).
using Inventor;

namespace Host
{
    public partial class AssemblyDocument : Document, Inventor.AssemblyDocument
    {
        internal AssemblyDocument(Application application) : base(application, DocumentTypeEnum.kAssemblyDocumentObject)
        {
            SubType = "{E60F81E1-49B3-11D0-93C3-7E0706000000}";
        }

        internal override string DefaultBaseName => "Assembly";
    }
}
