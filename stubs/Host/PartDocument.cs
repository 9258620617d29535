// Stand-in for the CAD host (not rebuilt): a part document. Its file holds, besides the property
// sets, "[part]" with material, mass (kg), volume (cm^3), the range box (cm) and whether it is
// sheet metal (with its thickness), and "[parameter <name>]" sections.
using Inventor;

namespace Host
{
    public partial class PartDocument : Document, Inventor.PartDocument
    {
        public const string SheetMetalSubType = "{9C464203-9BAE-11D3-8BAD-0060B0CE6BB4}";
        public const string PartSubType = "{4D29B490-49B2-11D0-93C3-7E0706000000}";

        internal PartDocument(Application application) : base(application, DocumentTypeEnum.kPartDocumentObject)
        {
            SubType = PartSubType;
        }

        internal override string DefaultBaseName => "Part";

        public bool IsSheetMetal => SubType == SheetMetalSubType;
    }
}
