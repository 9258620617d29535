/*
 * One model file the Make drawings batch may draw: where it is, its parts-list position, its kind
 * and category, and the choices the selection dialog and the batch attach to it. Instances are
 * compared by reference, so each stands for its own row in the dialogs.
 */
namespace DrawingModule.UI
{
    internal sealed class BatchDocumentInfo
    {
        internal BatchDocumentInfo(string fullPath, string fileName, string positionNumber, PartDocumentKind kind, string categoryName, string typeLabel)
        {
            FullPath = fullPath;
            FileName = fileName;
            PositionNumber = positionNumber;
            Kind = kind;
            CategoryName = categoryName;
            TypeLabel = typeLabel;
        }

        internal string FullPath { get; }
        internal string FileName { get; }
        internal string PositionNumber { get; }
        internal PartDocumentKind Kind { get; }
        internal string CategoryName { get; }
        internal string TypeLabel { get; }
        internal bool HasExistingDrawing { get; set; }
        /// <summary>Options set for this file in the selection dialog; null uses the category's.</summary>
        internal CategoryTemplateMapping CustomOverrides { get; set; }
        internal string CustomTemplatePath { get; set; }
        internal string SheetSizeOverride { get; set; }
        internal string OrientationOverride { get; set; }
        /// <summary>The options and template the batch settled on for this file.</summary>
        internal CategoryTemplateMapping ResolvedOptions { get; set; }
        internal string ResolvedTemplatePath { get; set; }
    }
}
