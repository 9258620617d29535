/*
 * Option values for drawing creation mode and part document kind.
 */
namespace DrawingModule;

internal enum DrawingMode
{
    ActiveDocument = 0,
    OneDrawingPerModelFile = 1
}

internal enum PartDocumentKind
{
    Generic = 0,
    Profile = 1,
    SheetMetal = 2
}
