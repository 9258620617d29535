/*
 * Option values for dialogs: resolving file-name collisions, proposed drawing changes and how view
 * scale is chosen.
 */
namespace DrawingModule.UI;

internal enum CollisionResolution
{
    /// <summary>
    /// Cancel has value zero, so a default-initialised field means Cancel.
    /// </summary>
    Cancel = 0,
    OverwriteAll = 1,
    RenameAll = 2
}

internal enum DrawingProposedActionKind
{
    None = 0,
    UpdateViewLabel = 1,
    SetUnknownViewLabel = 2,
    AddSheet = 3,
    AddView = 4,
    DeleteView = 5
}

internal enum DrawingScaleModeOption
{
    BestFit = 0,
    NsEnIso = 1,
    DefinedInDrawing = 2
}
