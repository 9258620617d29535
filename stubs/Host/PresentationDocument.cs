// Stand-in for the CAD host (not rebuilt): a presentation document (.ipn) with its exploded views
// ("[explodedview <name>]" sections).
using Inventor;

namespace Host
{
    public partial class PresentationDocument : Document, Inventor.PresentationDocument
    {
        internal PresentationDocument(Application application) : base(application, DocumentTypeEnum.kPresentationDocumentObject)
        {
            SubType = "{76283A80-50DD-11D3-A7E3-00C04F79D7BC}";
        }

        internal override string DefaultBaseName => "Presentation";
    }
}
