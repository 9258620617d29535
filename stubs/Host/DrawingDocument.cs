// Stand-in for the CAD host (not rebuilt): a drawing document (.idw or .dwg). Its file holds,
// besides the property sets, "[sheet <name>]" sections and, per sheet, its views, parts lists,
// dimensions, title block and border.
using Inventor;

namespace Host
{
    public partial class DrawingDocument : Document
    {
        internal DrawingDocument(Application application) : base(application, DocumentTypeEnum.kDrawingDocumentObject)
        {
            SubType = "{BBF9FDF1-52DC-11D0-8C04-0800090BE8EC}";
        }

        internal override string DefaultBaseName => "Drawing";
    }
}
