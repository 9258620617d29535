/*
 * Export PNG: asks for the export options, saves the active view as a PNG of the chosen width
 * (height from the view's aspect ratio) into the chosen folder, with work features, sketches and
 * UCS triads hidden for the export when asked, and reports what happened.
 */
using System.Diagnostics;
using System.Windows.Forms;
using Inventor;
using ToolsModule.UI;

namespace ToolsModule;

public sealed partial class ToolsModuleMain
{
    private void ExportPng()
    {
        Inventor.Application app = m_host.InventorApp;
        ToolsModuleConfiguration config = ToolsConfigStore.Load(m_configPath);

        bool transparent;
        int width;
        string folder;
        bool hideWorkFeatures;
        // A configuration without an ExportPng section gets default options; the dialog's values
        // are copied into locals before it is disposed, and Cancel returns before anything is
        // hidden, exported or reported.
        using (var dialog = new ExportPngOptionsDialog(config.ExportPng ?? new ExportPngOptions(), app))
        {
            if (dialog.ShowDialog() != DialogResult.OK)
                return;
            transparent = dialog.TransparentBackground;
            width = dialog.WidthPixels;
            folder = dialog.TargetFolder;
            hideWorkFeatures = dialog.HideWorkFeatures;
        }

        // These start with their failure values so that the catch, the finally and the report call
        // read something defined, however far the try gets.
        int height = 0;
        bool hideApplied = false;
        bool ok = false;
        string outputPath = string.Empty;
        string error = null;
        Stopwatch stopwatch = Stopwatch.StartNew();
        ObjectVisibility visibility = null;
        bool workFeatures = false, sketches = false, triads = false;
        try
        {
            Document document = app.ActiveDocument ?? throw new InvalidOperationException("No document is open.");
            Inventor.View view = app.ActiveView ?? throw new InvalidOperationException("The document has no view to export.");
            // Height keeps the view's aspect ratio: a 1920 width and a 1000 x 600 view give 1920 *
            // 600 / 1000 = 1152. The inner Max avoids dividing by a zero width, and the outer one
            // keeps at least one pixel.
            height = Math.Max(1, (int)Math.Round(width * (double)view.Height / Math.Max(1, view.Width)));

            if (hideWorkFeatures)
            {
                // Only part and assembly documents give an ObjectVisibility; for any other kind it
                // stays null, nothing is hidden, and hideApplied stays false for the report.
                visibility = (document as PartDocument)?.ObjectVisibility ?? (document as AssemblyDocument)?.ObjectVisibility;
                if (visibility != null)
                {
                    // The current settings are kept so the finally block can put them back as they
                    // were, not simply switch them on.
                    workFeatures = visibility.AllWorkFeatures;
                    sketches = visibility.Sketches;
                    triads = visibility.UCSTriads;
                    visibility.AllWorkFeatures = false;
                    visibility.Sketches = false;
                    visibility.UCSTriads = false;
                    hideApplied = true;
                }
            }

            System.IO.Directory.CreateDirectory(folder);
            // The image is named after the document with its extension dropped, so a display name
            // of Bracket.ipt becomes Bracket.png in the chosen folder.
            outputPath = System.IO.Path.Combine(folder, System.IO.Path.GetFileNameWithoutExtension(document.DisplayName) + ".png");
            NameValueMap options = app.TransientObjects.CreateNameValueMap();
            options.Add("TransparentBackground", transparent);
            view.SaveAsBitmapWithOptions(outputPath, width, height, options);
            ok = true;
            m_host.Log($"Export PNG: {outputPath} ({width} x {height}).");
        }
        catch (Exception ex)
        {
            // Cleared so the report is not given the path of a file that was not written.
            outputPath = string.Empty;
            error = ex.Message;
            m_host.Log("Export PNG failed.", ex);
        }
        finally
        {
            // Runs after success and failure alike, so the document never keeps the export's
            // hidden state.
            if (hideApplied)
            {
                visibility.AllWorkFeatures = workFeatures;
                visibility.Sketches = sketches;
                visibility.UCSTriads = triads;
            }
        }

        ExportPngReportDialog.ShowIfNeeded(ok, outputPath, folder, transparent, width, height, false,
            hideWorkFeatures, hideApplied, stopwatch.Elapsed, error, app);
    }
}
