/*
 * Create independent: the Vault numbering schemes offered for the new file name, and the copy of a
 * component (and its drawing) under a new name that the selected occurrence is pointed at.
 */
using Inventor;
using VaultStandIn;
using File = System.IO.File;
using Path = System.IO.Path;

namespace ToolsModule;

/// <summary>A Vault file numbering scheme, by name.</summary>
public sealed class VaultScheme
{
    public VaultScheme(string name)
    {
        Name = name;
    }

    public string Name { get; }
}

internal static class CreateIndependentService
{
    /// <summary>
    /// Lists the numbering schemes of the given Vault connection, or of the current one when it is
    /// null; no connection gives an empty list.
    /// </summary>
    internal static IReadOnlyList<VaultScheme> GetAvailableVaultSchemes(Inventor.Application invApp, VaultConnection connection)
    {
        connection ??= VaultConnection.Current;
        if (connection == null)
            return Array.Empty<VaultScheme>();
        return connection.GetNumberingSchemes().Select(name => new VaultScheme(name)).ToList();
    }

    /// <summary>
    /// Saves a copy of the occurrence's file under the new name in the same folder, points the
    /// occurrence at it, and copies the file's drawing (same name, .idw or .dwg) with its
    /// reference moved to the copy; the copied drawing stays open when asked. Returns the copy.
    /// </summary>
    internal static string CreateIndependent(Inventor.Application invApp, ComponentOccurrence occurrence, string newName, bool keepCopiedDrawingOpen)
    {
        var source = (Document)occurrence.Definition.Document;
        string sourcePath = source.FullFileName;
        string folder = Path.GetDirectoryName(sourcePath);
        string newPath = Path.Combine(folder, newName + Path.GetExtension(sourcePath));
        if (File.Exists(newPath))
            throw new InvalidOperationException("A file with that name already exists:\n" + newPath);

        source.SaveAs(newPath, true);
        occurrence.Replace(newPath, false);

        string drawingPath = new[] { ".idw", ".dwg" }.Select(ext => Path.ChangeExtension(sourcePath, ext)).FirstOrDefault(File.Exists);
        if (drawingPath != null)
        {
            string newDrawingPath = Path.Combine(folder, newName + Path.GetExtension(drawingPath));
            bool wasOpen = invApp.Documents.OfType<Document>().Any(d => string.Equals(d.FullFileName, drawingPath, StringComparison.OrdinalIgnoreCase));
            var drawing = (Document)invApp.Documents.Open(drawingPath, false);
            drawing.SaveAs(newDrawingPath, true);
            if (!wasOpen)
                drawing.Close(true);

            var copy = (DrawingDocument)invApp.Documents.Open(newDrawingPath, keepCopiedDrawingOpen);
            foreach (Sheet sheet in copy.Sheets)
            {
                foreach (DrawingView view in sheet.DrawingViews)
                {
                    if (string.Equals(view.ReferencedFile.FullFileName, sourcePath, StringComparison.OrdinalIgnoreCase))
                        view.ReferencedFile.ReplaceReference(newPath);
                }
            }
            copy.Save();
            if (!keepCopiedDrawingOpen)
                copy.Close(true);
        }

        return newPath;
    }
}
