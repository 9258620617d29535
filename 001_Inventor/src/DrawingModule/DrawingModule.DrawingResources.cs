/*
 * Refreshes an open drawing from a template preset and reads sheet facts out of template files,
 * all as members of DrawingModule. UpdateDrawingResources loads the presets, lets the user pick
 * one, opens the template hidden and runs ApplyDrawingResourcePreset inside one transaction. That
 * method copies definitions into the drawing, then visits every sheet to set its format, title
 * block, border and parts list position. Separate helpers turn sheet size and orientation into
 * text labels and back, cache per-template sheet info, and build thumbnails.
 * ApplyExtentDimensionsToSelectedViews wraps dimensioning of picked views in its own transaction
 * so that a failure leaves the drawing unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Linq;
using DrawingModule.UI;
using PropertyTools.Modules;

namespace DrawingModule
{
    public sealed partial class DrawingModule : IPropertyToolsModule, IDisposable
    {
        /// <summary>
        /// Builds a display label for the sheet's size. Known sizes get their short name, and any
        /// other size gets a Custom label in millimetres. Any COM failure gives an empty string.
        /// </summary>
        private static string SheetSizeLabel(Inventor.Sheet sheet)
        {
            try
            {
                // Sheet width and height come in centimetres, so multiplying by 10 gives
                // millimetres. For example, 21.0 × 29.7 cm becomes "Custom (210 × 297 mm)" when
                // the size enum is not one of those listed.
                double widthMm = sheet.Width * 10.0;
                double heightMm = sheet.Height * 10.0;
                string label = sheet.Size switch
                {
                    Inventor.DrawingSheetSizeEnum.kA0DrawingSheetSize => "A0",
                    Inventor.DrawingSheetSizeEnum.kA1DrawingSheetSize => "A1",
                    Inventor.DrawingSheetSizeEnum.kA2DrawingSheetSize => "A2",
                    Inventor.DrawingSheetSizeEnum.kA3DrawingSheetSize => "A3",
                    Inventor.DrawingSheetSizeEnum.kA4DrawingSheetSize => "A4",
                    Inventor.DrawingSheetSizeEnum.kADrawingSheetSize => "A",
                    Inventor.DrawingSheetSizeEnum.kBDrawingSheetSize => "B",
                    Inventor.DrawingSheetSizeEnum.kCDrawingSheetSize => "C",
                    Inventor.DrawingSheetSizeEnum.kDDrawingSheetSize => "D",
                    Inventor.DrawingSheetSizeEnum.kEDrawingSheetSize => "E",
                    Inventor.DrawingSheetSizeEnum.kFDrawingSheetSize => "F",
                    Inventor.DrawingSheetSizeEnum.k9x12InDrawingSheetSize => "9x12 in",
                    Inventor.DrawingSheetSizeEnum.k12x18InDrawingSheetSize => "12x18 in",
                    Inventor.DrawingSheetSizeEnum.k18x24InDrawingSheetSize => "18x24 in",
                    Inventor.DrawingSheetSizeEnum.k24x36InDrawingSheetSize => "24x36 in",
                    Inventor.DrawingSheetSizeEnum.k36x48InDrawingSheetSize => "36x48 in",
                    Inventor.DrawingSheetSizeEnum.k30x42InDrawingSheetSize => "30x42 in",
                    _ => string.Empty
                };

                // Enum values not listed in the switch fall to the empty label, which is what
                // selects the Custom text here.
                return string.IsNullOrEmpty(label)
                    ? $"Custom ({widthMm:0} × {heightMm:0} mm)"
                    : label;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Gives portrait dimensions in centimetres (width smaller than height) for the ISO A0 to
        /// A4 labels only. The match is exact and case-sensitive, so "a4" or "Custom (…)" return
        /// false with both outputs set to 0.
        /// </summary>
        internal static bool TryGetSheetSizeDimensions(string sizeLabel, out double widthCm, out double heightCm)
        {
            switch (sizeLabel)
            {
                case "A4":
                    widthCm = 21.0;
                    heightCm = 29.7;
                    return true;
                case "A3":
                    widthCm = 29.7;
                    heightCm = 42.0;
                    return true;
                case "A2":
                    widthCm = 42.0;
                    heightCm = 59.4;
                    return true;
                case "A1":
                    widthCm = 59.4;
                    heightCm = 84.1;
                    return true;
                case "A0":
                    widthCm = 84.1;
                    heightCm = 118.9;
                    return true;
                default:
                    widthCm = 0.0;
                    heightCm = 0.0;
                    return false;
            }
        }

        /// <summary>
        /// Reverses SheetSizeLabel for every named size, so its labels convert back to the same
        /// enum. Custom and empty labels return false with the default enum value.
        /// </summary>
        internal static bool TryGetSheetSizeEnum(string sizeLabel, out Inventor.DrawingSheetSizeEnum sheetSize)
        {
            switch (sizeLabel)
            {
                case "A0":
                    sheetSize = Inventor.DrawingSheetSizeEnum.kA0DrawingSheetSize;
                    return true;
                case "A1":
                    sheetSize = Inventor.DrawingSheetSizeEnum.kA1DrawingSheetSize;
                    return true;
                case "A2":
                    sheetSize = Inventor.DrawingSheetSizeEnum.kA2DrawingSheetSize;
                    return true;
                case "A3":
                    sheetSize = Inventor.DrawingSheetSizeEnum.kA3DrawingSheetSize;
                    return true;
                case "A4":
                    sheetSize = Inventor.DrawingSheetSizeEnum.kA4DrawingSheetSize;
                    return true;
                case "A":
                    sheetSize = Inventor.DrawingSheetSizeEnum.kADrawingSheetSize;
                    return true;
                case "B":
                    sheetSize = Inventor.DrawingSheetSizeEnum.kBDrawingSheetSize;
                    return true;
                case "C":
                    sheetSize = Inventor.DrawingSheetSizeEnum.kCDrawingSheetSize;
                    return true;
                case "D":
                    sheetSize = Inventor.DrawingSheetSizeEnum.kDDrawingSheetSize;
                    return true;
                case "E":
                    sheetSize = Inventor.DrawingSheetSizeEnum.kEDrawingSheetSize;
                    return true;
                case "F":
                    sheetSize = Inventor.DrawingSheetSizeEnum.kFDrawingSheetSize;
                    return true;
                case "9x12 in":
                    sheetSize = Inventor.DrawingSheetSizeEnum.k9x12InDrawingSheetSize;
                    return true;
                case "12x18 in":
                    sheetSize = Inventor.DrawingSheetSizeEnum.k12x18InDrawingSheetSize;
                    return true;
                case "18x24 in":
                    sheetSize = Inventor.DrawingSheetSizeEnum.k18x24InDrawingSheetSize;
                    return true;
                case "24x36 in":
                    sheetSize = Inventor.DrawingSheetSizeEnum.k24x36InDrawingSheetSize;
                    return true;
                case "36x48 in":
                    sheetSize = Inventor.DrawingSheetSizeEnum.k36x48InDrawingSheetSize;
                    return true;
                case "30x42 in":
                    sheetSize = Inventor.DrawingSheetSizeEnum.k30x42InDrawingSheetSize;
                    return true;
                default:
                    sheetSize = default;
                    return false;
            }
        }

        /// <summary>
        /// Reverses the "Landscape" and "Portrait" labels produced by OrientationLabelFromValue.
        /// Any other text, including null, returns false.
        /// </summary>
        internal static bool TryGetOrientationValue(string orientationLabel, out Inventor.PageOrientationTypeEnum orientationValue)
        {
            switch (orientationLabel)
            {
                case "Landscape":
                    orientationValue = Inventor.PageOrientationTypeEnum.kLandscapePageOrientation;
                    return true;
                case "Portrait":
                    orientationValue = Inventor.PageOrientationTypeEnum.kPortraitPageOrientation;
                    return true;
                default:
                    orientationValue = default;
                    return false;
            }
        }

        /// <summary>
        /// Finds the templates folder in two steps: the active design project's templates path
        /// first, then the application's file options. A step counts only when its path is
        /// non-blank and exists on disk, and the result is made absolute. An empty string means
        /// neither step worked.
        /// </summary>
        internal static string ResolveInventorTemplatesFolder(Inventor.Application inventorApp)
        {
            if (inventorApp == null)
            {
                return string.Empty;
            }

            // COM failures while reading the project path are swallowed so that the file options
            // step still runs.
            try
            {
                string activeTemplatesFolder = inventorApp.DesignProjectManager?.ActiveDesignProject?.TemplatesPath?.Trim() ?? string.Empty;
                if (!string.IsNullOrWhiteSpace(activeTemplatesFolder) &&
                    Directory.Exists(activeTemplatesFolder))
                {
                    return Path.GetFullPath(activeTemplatesFolder);
                }
            }
            catch
            {
            }

            try
            {
                string configuredTemplatesFolder = inventorApp.FileOptions?.TemplatesPath?.Trim() ?? string.Empty;
                if (!string.IsNullOrWhiteSpace(configuredTemplatesFolder) &&
                    Directory.Exists(configuredTemplatesFolder))
                {
                    return Path.GetFullPath(configuredTemplatesFolder);
                }
            }
            catch
            {
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the size and orientation labels of a template's first sheet, opening the file at
        /// most once per path. Missing or unreadable templates give null.
        /// </summary>
        internal static TemplateSheetInfo? GetTemplateSheetInfo(Inventor.Application inventorApp, string templatePath)
        {
            if (inventorApp == null || string.IsNullOrWhiteSpace(templatePath) || !File.Exists(templatePath))
            {
                return null;
            }

            // The lock covers both the lookup and the opening of the template, so concurrent
            // callers wait rather than open the same file twice.
            lock (s_templateSheetInfoCache)
            {
                // Null results are cached too, so a template that failed to open is not opened
                // again for the rest of the process.
                if (s_templateSheetInfoCache.TryGetValue(templatePath, out TemplateSheetInfo? cachedInfo))
                {
                    return cachedInfo;
                }

                TemplateSheetInfo? templateInfo = null;
                Inventor._Document? templateDocument = null;

                try
                {
                    // The second argument opens the template without showing it to the user.
                    templateDocument = inventorApp.Documents.Open(templatePath, false);

                    if (templateDocument is Inventor.DrawingDocument drawingDocument && drawingDocument.Sheets.Count >= 1)
                    {
                        // Inventor sheet collections are 1-based, so index 1 is the first sheet.
                        Inventor.Sheet templateSheet = drawingDocument.Sheets[1];
                        string? sizeLabel = null;
                        string? orientationLabel = null;

                        // Each label is read in its own try block, so a failure on one still
                        // leaves the other available in the result.
                        try
                        {
                            sizeLabel = SheetSizeLabel(templateSheet);
                        }
                        catch
                        {
                        }

                        try
                        {
                            orientationLabel = OrientationLabelFromValue(templateSheet);
                        }
                        catch
                        {
                        }

                        templateInfo = new TemplateSheetInfo(sizeLabel, orientationLabel);
                    }
                }
                catch
                {
                }
                finally
                {
                    if (templateDocument != null)
                    {
                        try
                        {
                            // Closing happens in finally, so the template is released whether or
                            // not reading succeeded.
                            templateDocument.Close(true);
                        }
                        catch
                        {
                        }
                    }
                }

                // Caches by the path string as given; lookups ignore case but do not normalise the
                // path.
                s_templateSheetInfoCache[templatePath] = templateInfo;
                return templateInfo;
            }
        }

        /// <summary>
        /// Returns "Landscape" or "Portrait" from the first of three reads that gives an answer, or
        /// null if even the dimensions cannot be read.
        /// </summary>
        private static string? OrientationLabelFromValue(Inventor.Sheet sheet)
        {
            // Prefer direct read of the orientation property.
            try
            {
                // An orientation value that is neither of the two cases falls out of the switch
                // and on to the reflection attempt.
                switch ((Inventor.PageOrientationTypeEnum)sheet.Orientation)
                {
                    case Inventor.PageOrientationTypeEnum.kLandscapePageOrientation:
                        return "Landscape";
                    case Inventor.PageOrientationTypeEnum.kPortraitPageOrientation:
                        return "Portrait";
                }
            }
            catch
            {
            }

            // Fall back to COM reflection in case of late-binding or interop edge cases.
            try
            {
                // ComGet returns null on failure, and Convert.ToInt32(null) gives 0, which matches
                // neither case and falls through.
                switch (Convert.ToInt32(ComGet(sheet, "Orientation")))
                {
                    case (int)Inventor.PageOrientationTypeEnum.kLandscapePageOrientation:
                        return "Landscape";
                    case (int)Inventor.PageOrientationTypeEnum.kPortraitPageOrientation:
                        return "Portrait";
                }
            }
            catch
            {
            }

            // Dimension inference fallback: a sheet is landscape when wider than tall.
            try
            {
                // A square sheet is reported as Portrait because the comparison is strict.
                return sheet.Width > sheet.Height ? "Landscape" : "Portrait";
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns null both when template info is unavailable and when its size label could not be
        /// read.
        /// </summary>
        internal static string? GetTemplateSheetSizeLabel(Inventor.Application inventorApp, string templatePath)
        {
            return GetTemplateSheetInfo(inventorApp, templatePath)?.SizeLabel;
        }

        /// <summary>
        /// Opens the template hidden, reads its thumbnail and returns it as a Bitmap that the
        /// caller owns and must dispose. Null means no file, no thumbnail or a failure, which is
        /// logged.
        /// </summary>
        private Bitmap? ReadTemplateThumbnail(string templatePath)
        {
            if (string.IsNullOrWhiteSpace(templatePath) || !File.Exists(templatePath))
            {
                return null;
            }

            Inventor.DrawingDocument? templateDocument = null;

            try
            {
                // The cast throws if the file is not a drawing; the catch below turns that into a
                // logged null.
                templateDocument = (Inventor.DrawingDocument)m_host.InventorApp.Documents.Open(templatePath, false);
                // Thumbnail is read through dynamic dispatch, so a missing member fails at run
                // time and is logged rather than failing at compile time.
                object? thumbnail = ((dynamic)templateDocument).Thumbnail;
                if (thumbnail is null)
                {
                    return null;
                }

                Image image = AxHostImageConverter.Convert(thumbnail);
                if (image is null)
                {
                    return null;
                }

                // A Bitmap result is returned as is; any other Image type, such as a metafile, is
                // redrawn below.
                if (image is Bitmap bitmap)
                {
                    return bitmap;
                }

                // Copies the image into a new 32-bit ARGB bitmap of the same size so that the
                // caller always gets a Bitmap.
                Bitmap buffered = new(image.Width, image.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                using (Graphics graphics = Graphics.FromImage(buffered))
                {
                    graphics.DrawImage(image, 0, 0, image.Width, image.Height);
                }

                // The source image is disposed once copied, because only the buffered copy leaves
                // this method.
                image.Dispose();
                return buffered;
            }
            catch (Exception exception)
            {
                m_host.Log("ReadTemplateThumbnail failed.", exception);
                return null;
            }
            finally
            {
                if (templateDocument != null)
                {
                    try
                    {
                        templateDocument.Close(false);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Swaps the sheet's title block for one from the given definition while keeping filled-in
        /// prompt values. It matches each new prompt to an old value by name, through the alias
        /// map, and blank prompts get an empty string.
        /// </summary>
        private static void ReplaceTitleBlockOnSheet(
            Inventor.Sheet sheet,
            Inventor.TitleBlockDefinition definition,
            IReadOnlyDictionary<string, string> aliasMap)
        {
            ArgumentNullException.ThrowIfNull(sheet);
            ArgumentNullException.ThrowIfNull(definition);

            // Old values must be collected before the delete below, because once the old title
            // block is gone its prompt results can no longer be read.
            Dictionary<string, string> existingPromptValues = sheet.TitleBlock == null
                ? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                : CollectPromptValues(sheet.TitleBlock);

            List<PromptTextBoxInfo> promptTextBoxes = GetPromptTextBoxes(definition);
            // The sheet is made active before its title block is deleted and added again.
            sheet.Activate();

            if (sheet.TitleBlock != null)
            {
                sheet.TitleBlock.Delete();
            }

            // A definition without prompt text boxes takes no prompt array, so it is added
            // plainly.
            if (promptTextBoxes.Count == 0)
            {
                sheet.AddTitleBlock(definition, Type.Missing, Type.Missing);
                return;
            }

            // Builds the values in the same order as promptTextBoxes; the add call matches array
            // entries to prompts by position.
            object promptValues = promptTextBoxes
                .Select(prompt => ResolvePromptValue(prompt.PromptName, existingPromptValues, aliasMap))
                .ToArray();

            try
            {
                sheet.AddTitleBlock(definition, Type.Missing, promptValues);
            }
            catch (COMException)
            {
                // If the prompt array is rejected, the title block is still added without values
                // and the loop below fills the prompts one by one.
                sheet.AddTitleBlock(definition, Type.Missing, Type.Missing);
            }

            if (sheet.TitleBlock == null)
            {
                return;
            }

            // Writes every prompt again after the add. This covers the fallback path and any
            // values the array did not apply.
            foreach (PromptTextBoxInfo promptTextBox in promptTextBoxes)
            {
                string promptValue = ResolvePromptValue(promptTextBox.PromptName, existingPromptValues, aliasMap);

                try
                {
                    // A failure on one text box is ignored so that the other prompts are still
                    // set.
                    sheet.TitleBlock.SetPromptResultText(promptTextBox.TextBox, promptValue);
                }
                catch (COMException)
                {
                }
            }
        }

        /// <summary>
        /// Lists the text boxes in the definition's sketch that hold a prompt, in collection order,
        /// each paired with its prompt name. No sketch or no text boxes gives an empty list.
        /// </summary>
        private static List<PromptTextBoxInfo> GetPromptTextBoxes(Inventor.TitleBlockDefinition definition)
        {
            List<PromptTextBoxInfo> result = [];
            if (definition.Sketch?.TextBoxes == null)
            {
                return result;
            }

            foreach (Inventor.TextBox textBox in definition.Sketch.TextBoxes)
            {
                string promptName = GetPromptName(textBox);
                if (!string.IsNullOrWhiteSpace(promptName))
                {
                    result.Add(new PromptTextBoxInfo(textBox, promptName));
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the trimmed inner text of the first Prompt element in the box's formatted text. For
        /// example, "&lt;Prompt Name=\"x\"&gt;Drawn by&lt;/Prompt&gt;" gives "Drawn by". Plain
        /// text, or a box whose text cannot be read, gives an empty string.
        /// </summary>
        private static string GetPromptName(Inventor.TextBox textBox)
        {
            string text;
            try
            {
                text = textBox.FormattedText ?? string.Empty;
            }
            catch (COMException)
            {
                return string.Empty;
            }

            // Singleline lets the inner text span line breaks, and the lazy group stops at the
            // first closing tag.
            Match match = Regex.Match(text, @"<Prompt[^>]*>(.*?)</Prompt>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            return match.Success ? match.Groups[1].Value.Trim() : string.Empty;
        }

        /// <summary>
        /// Looks up the old value for a new prompt in three steps: alias translation, exact lookup
        /// through the dictionary's own comparer, then a scan comparing normalised names. Anything
        /// unmatched gives an empty string, which clears that prompt.
        /// </summary>
        private static string ResolvePromptValue(
            string targetName,
            IReadOnlyDictionary<string, string> sourceValues,
            IReadOnlyDictionary<string, string> aliasMap)
        {
            if (string.IsNullOrWhiteSpace(targetName))
            {
                return string.Empty;
            }

            // The alias map translates a new prompt name into the old one, for example mapping
            // "Designer" to "Drawn by". Names not in the map are looked up as they are.
            string lookupName = aliasMap.TryGetValue(targetName, out string? mappedName)
                ? mappedName
                : targetName;

            if (sourceValues.TryGetValue(lookupName, out string? value))
            {
                return value;
            }

            string normalizedLookup = NormalizePromptName(lookupName);
            // The scan is linear and returns the first candidate whose normalised name matches, so
            // with duplicates the dictionary's enumeration order decides the winner.
            foreach ((string candidateName, string candidateValue) in sourceValues)
            {
                if (string.Equals(NormalizePromptName(candidateName), normalizedLookup, StringComparison.OrdinalIgnoreCase))
                {
                    return candidateValue;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Reduces a prompt name to its letters and digits, so "Drawn by:" and "DRAWN_BY" match.
        /// </summary>
        private static string NormalizePromptName(string name)
        {
            return new string((name ?? string.Empty).Where(char.IsLetterOrDigit).ToArray());
        }

        /// <summary>
        /// Refreshes every out-of-date style in the drawing from the global library. Each failing
        /// style is logged and skipped, so one bad style does not stop the rest.
        /// </summary>
        private void UpdateStylesFromGlobal(Inventor.DrawingDocument drawingDocument)
        {
            ArgumentNullException.ThrowIfNull(drawingDocument);

            foreach (Inventor.Style style in drawingDocument.StylesManager.Styles)
            {
                try
                {
                    if (!style.UpToDate)
                    {
                        style.UpdateFromGlobal();
                    }
                }
                catch (COMException exception)
                {
                    m_host.Log($"Failed to update drawing style '{style.Name}' from global.", exception);
                }
            }
        }

        /// <summary>
        /// Adds extent dimensions to selected views, using the current selection or an interactive
        /// pick when nothing is selected. All changes go into one transaction, and any error is
        /// logged and shown to the user.
        /// </summary>
        private void ApplyExtentDimensionsToSelectedViews()
        {
            if (m_host == null)
            {
                throw new InvalidOperationException("The Drawing module has not been initialized.");
            }

            // The button is remembered before the document check, so even a rejected click updates
            // the last-used dimension button.
            RememberLastUsedDimensionButton(ExtentDimensionButtonInternalName);
            if (m_host.InventorApp.ActiveDocument is not Inventor.DrawingDocument drawingDocument)
            {
                MessageBox.Show(
                    "Extent Dimension is only available for drawing documents.",
                    DrawingPanelDisplayName,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
                return;
            }

            try
            {
                // Only drawing views in the selection set are used; if there are none, the user is
                // asked to pick instead.
                List<Inventor.DrawingView> selectedViews = GetSelectedDrawingViews(drawingDocument.SelectSet);
                if (selectedViews.Count == 0)
                {
                    // No pre-selection — enter interactive pick mode so the user can
                    // click one or more views on the drawing sheet.
                    selectedViews = PromptForDrawingViewSelection("Select view to dimension");
                    if (selectedViews.Count == 0)
                    {
                        return; // user cancelled
                    }
                }
                // The transaction is started only after views are known, so a cancelled pick
                // leaves no empty transaction behind.
                Inventor.Transaction transaction = m_host.InventorApp.TransactionManager.StartTransaction(drawingDocument, ExtentDimensionButtonLabel);
                try
                {
                    ApplyExtentDimensions(selectedViews, quiet: false);
                    transaction.End();
                }
                catch
                {
                    // A failing Abort is swallowed so that the original exception is the one
                    // rethrown to the outer handler.
                    try
                    {
                        transaction.Abort();
                    }
                    catch
                    {
                    }

                    throw;
                }
            }
            catch (Exception exception)
            {
                m_host.Log("Extent Dimension failed for the selected drawing views.", exception);
                MessageBox.Show(
                    $"Could not add extent dimensions:\n{exception.Message}",
                    DrawingPanelDisplayName,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Runs the whole resource update: it loads presets, lets the user choose one, checks that
        /// the template exists, applies the preset in a single transaction and always closes the
        /// template.
        /// </summary>
        private void UpdateDrawingResources()
        {
            if (m_host == null)
            {
                throw new InvalidOperationException("The Drawing module has not been initialized.");
            }

            if (m_host.InventorApp.ActiveDocument is not Inventor.DrawingDocument drawingDocument)
            {
                MessageBox.Show(
                    "Update drawing resources is only available for drawing documents.",
                    DrawingPanelDisplayName,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
                return;
            }

            // Config is loaded from m_configPath on every call, so edits to the file are picked up
            // without a restart.
            DrawingModuleConfiguration drawingConfig = DrawingConfigStore.Load(m_configPath);
            // Presets with a blank name are dropped and the rest are cloned. A missing preset list
            // gives an empty list instead of a null.
            List<UpdateDrawingResourcePreset> presets = drawingConfig.UpdateDrawingResourcePresets?
                .Where(preset => !string.IsNullOrWhiteSpace(preset.Name))
                .Select(preset => preset.Clone())
                .ToList()
                ?? [];

            // The dialog receives the path resolver, definition reader and thumbnail reader as
            // delegates; a null return means the user cancelled.
            UpdateDrawingResourcePreset? selectedPreset = UpdateDrawingResourcesDialog.SelectPreset(
                presets,
                m_host.InventorApp,
                ResolveTemplatePath,
                ReadTemplateDefinitions,
                ReadTemplateThumbnail);
            if (selectedPreset == null)
            {
                return;
            }

            string resolvedTemplatePath = ResolveTemplatePath(selectedPreset.TemplatePath);
            if (string.IsNullOrWhiteSpace(resolvedTemplatePath) || !File.Exists(resolvedTemplatePath))
            {
                MessageBox.Show(
                    $"The configured drawing resource template could not be found:\n{selectedPreset.TemplatePath}",
                    DrawingPanelDisplayName,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return;
            }

            Inventor.DrawingDocument? templateDocument = null;
            Inventor.Transaction? transaction = null;

            try
            {
                // The template is opened hidden before the transaction begins, so the transaction
                // only covers changes to the target drawing.
                templateDocument = (Inventor.DrawingDocument)m_host.InventorApp.Documents.Open(resolvedTemplatePath, false);
                transaction = m_host.InventorApp.TransactionManager.StartTransaction(drawingDocument, $"Update Drawing Resources: {selectedPreset.Name}");

                ApplyDrawingResourcePreset(drawingDocument, templateDocument, selectedPreset);

                // Clearing the reference after End keeps the catch block from aborting a
                // transaction that has already been committed.
                transaction.End();
                transaction = null;

                // After all sheets are processed, the first sheet is activated again because
                // ReplaceTitleBlockOnSheet activates each sheet in turn.
                if (drawingDocument.Sheets.Count >= 1)
                {
                    drawingDocument.Sheets[1].Activate();
                }

                MessageBox.Show(
                    $"Preset '{selectedPreset.Name}' applied.",
                    DrawingPanelDisplayName,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            }
            catch (Exception exception)
            {
                // Abort rolls back every change made so far, including the styles and definitions
                // copied before a later step failed.
                transaction?.Abort();
                transaction = null;
                m_host.Log($"Update drawing resources failed for preset '{selectedPreset.Name}'.", exception);
                MessageBox.Show(
                    $"Could not update drawing resources:\n{exception.GetType().Name}: {exception.Message}",
                    DrawingPanelDisplayName,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
            finally
            {
                // The template is closed in finally, so it is released after both success and
                // failure; a failed close is only logged.
                if (templateDocument != null)
                {
                    try
                    {
                        templateDocument.Close(false);
                    }
                    catch (COMException exception)
                    {
                        m_host.Log("Failed to close drawing resource template.", exception);
                    }
                }
            }
        }

        /// <summary>
        /// Applies one preset in a fixed order: document-wide styles and definition copies come
        /// first, then the template sheet's format is captured, then every sheet is processed. It
        /// throws if a step is enabled but its definition name is blank.
        /// </summary>
        private void ApplyDrawingResourcePreset(
            Inventor.DrawingDocument drawingDocument,
            Inventor.DrawingDocument templateDocument,
            UpdateDrawingResourcePreset preset)
        {
            ArgumentNullException.ThrowIfNull(drawingDocument);
            ArgumentNullException.ThrowIfNull(templateDocument);
            ArgumentNullException.ThrowIfNull(preset);

            m_host.Log($"UpdateDrawingResources: applying preset '{preset.Name}' to '{drawingDocument.DisplayName}'.");
            m_host.Log($"  Options: styles={preset.UpdateStyles}, sheetSize={preset.ApplySheetSize}, titleBlock={preset.ApplyTitleBlock} ('{preset.TitleBlockDefinitionName}'), border={preset.ApplyBorder} ('{preset.BorderDefinitionName}'), repositionPartsList={preset.RepositionPartsList}.");
            m_host.Log($"  Sheets in drawing: {drawingDocument.Sheets.Count}. Sheets in template: {templateDocument.Sheets.Count}.");

            Inventor.TitleBlockDefinition? titleBlockDefinition = null;
            Inventor.BorderDefinition? borderDefinition = null;

            if (preset.UpdateStyles)
            {
                m_host.Log("  Updating styles from global...");
                UpdateStylesFromGlobal(drawingDocument);
                m_host.Log("  Styles updated.");
            }

            if (preset.ApplyTitleBlock)
            {
                // Styles may already be updated when this throws; the caller's transaction abort
                // undoes them.
                if (string.IsNullOrWhiteSpace(preset.TitleBlockDefinitionName))
                {
                    throw new InvalidOperationException("The selected preset has Title block enabled but no title block definition name configured.");
                }

                m_host.Log($"  Copying title block definition '{preset.TitleBlockDefinitionName}' from template...");
                Inventor.TitleBlockDefinition templateTitleBlock = GetTitleBlockDefinition(templateDocument, preset.TitleBlockDefinitionName);
                // The definition is copied into the target drawing with the replace flag set, so a
                // definition of the same name is overwritten.
                templateTitleBlock.CopyTo(drawingDocument, true);
                // The definition is looked up again in the drawing, because sheets must be given
                // the drawing's own copy and not the template's.
                titleBlockDefinition = GetTitleBlockDefinition(drawingDocument, preset.TitleBlockDefinitionName);
                m_host.Log($"  Title block definition '{preset.TitleBlockDefinitionName}' copied OK.");
            }

            if (preset.ApplyBorder)
            {
                if (string.IsNullOrWhiteSpace(preset.BorderDefinitionName))
                {
                    throw new InvalidOperationException("The selected preset has Border enabled but no border definition name configured.");
                }

                m_host.Log($"  Copying border definition '{preset.BorderDefinitionName}' from template...");
                Inventor.BorderDefinition templateBorder = GetBorderDefinition(templateDocument, preset.BorderDefinitionName);
                templateBorder.CopyTo(drawingDocument, true);
                borderDefinition = GetBorderDefinition(drawingDocument, preset.BorderDefinitionName);
                m_host.Log($"  Border definition '{preset.BorderDefinitionName}' copied OK.");
            }

            // --- Capture template sheet properties BEFORE the per-sheet loop ---
            object? templateSheetSize = null;
            object? templateOrientation = null;
            double templateSheetWidth = 0;
            double templateSheetHeight = 0;

            // Only the first template sheet is read. If sheet size is off or the template has no
            // sheets, width and height stay 0 and the size step below is skipped for every sheet.
            if (preset.ApplySheetSize && templateDocument.Sheets.Count >= 1)
            {
                Inventor.Sheet templateSheet = templateDocument.Sheets[1];
                templateSheetWidth  = templateSheet.Width;
                templateSheetHeight = templateSheet.Height;
                // Size and orientation are read through reflection; a failed read leaves null, and
                // ApplySheetFormat then skips that property.
                templateSheetSize   = ComGet(templateSheet, "Size");
                templateOrientation = ComGet(templateSheet, "Orientation");
                m_host.Log($"  Template sheet: W={templateSheetWidth:F2} cm, H={templateSheetHeight:F2} cm, SheetSize={templateSheetSize}, Orientation={templateOrientation}.");
            }

            // The alias map is empty, so prompt values carry over only by exact or normalised name
            // match.
            Dictionary<string, string> aliasMap = new(StringComparer.OrdinalIgnoreCase);

            foreach (Inventor.Sheet sheet in drawingDocument.Sheets)
            {
                m_host.Log($"  Processing sheet '{sheet.Name}' (W={sheet.Width:F2}, H={sheet.Height:F2})...");

                if (preset.ApplySheetSize && templateSheetWidth > 0 && templateSheetHeight > 0)
                {
                    m_host.Log($"    Applying sheet format: SheetSize={templateSheetSize}, Orientation={templateOrientation}, W={templateSheetWidth:F2}, H={templateSheetHeight:F2}...");
                    ApplySheetFormat(sheet, templateSheetSize, templateOrientation, templateSheetWidth, templateSheetHeight);
                    m_host.Log($"    Sheet format applied (now W={sheet.Width:F2}, H={sheet.Height:F2}).");
                }

                if (preset.ApplyTitleBlock)
                {
                    m_host.Log($"    Replacing title block on '{sheet.Name}'...");
                    // titleBlockDefinition is not null here, because ApplyTitleBlock either set it
                    // above or threw.
                    ReplaceTitleBlockOnSheet(sheet, titleBlockDefinition!, aliasMap);
                    m_host.Log("    Title block replaced.");
                }

                // When the border option is off, existing borders are left in place, as title
                // blocks are.
                if (preset.ApplyBorder && borderDefinition != null)
                {
                    m_host.Log($"    Replacing border on '{sheet.Name}'...");
                    if (sheet.Border != null)
                    {
                        sheet.Border.Delete();
                    }

                    sheet.AddBorder(borderDefinition);
                    m_host.Log("    Border replaced.");
                }

                // Parts lists are moved last, after the size, title block and border changes they
                // are placed against.
                if (preset.RepositionPartsList)
                {
                    RepositionPartsListOnSheet(sheet);
                }
            }

            m_host.Log($"UpdateDrawingResources: preset '{preset.Name}' applied successfully.");
        }

        /// <summary>
        /// Writes size and orientation to the sheet through reflection, and writes width and height
        /// directly only when the size value is 56065. Errors are logged and not rethrown, so the
        /// caller's processing of that sheet continues.
        /// </summary>
        private void ApplySheetFormat(Inventor.Sheet sheet, object? sheetSize, object? orientation, double width, double height)
        {
            ArgumentNullException.ThrowIfNull(sheet);

            try
            {
                if (sheetSize != null)
                {
                    // Size is written before Orientation, and each is written only when a value
                    // was captured from the template.
                    ComSet(sheet, "Size", sheetSize);
                }

                if (orientation != null)
                {
                    ComSet(sheet, "Orientation", orientation);
                }

                // Convert.ToInt32 is applied to the boxed enum value read from the template sheet.
                // Width and height are written only for this one size value.
                if (sheetSize != null && Convert.ToInt32(sheetSize) == 56065)
                {
                    sheet.Width = width;
                    sheet.Height = height;
                }
            }
            catch (COMException exception)
            {
                m_host.Log($"    ApplySheetFormat: COMException — {exception.Message}");
            }
            catch (Exception exception)
            {
                m_host.Log($"    ApplySheetFormat: {exception.GetType().Name} — {exception.Message}");
            }
        }

        /// <summary>
        /// Reads a property by name through late binding on the object's runtime type. Any
        /// exception, including a missing property, gives null.
        /// </summary>
        private static object? ComGet(object comObject, string propertyName)
        {
            try
            {
                return comObject.GetType().InvokeMember(
                    propertyName,
                    BindingFlags.GetProperty,
                    null,
                    comObject,
                    null);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Writes a property by name through late binding. Unlike ComGet, exceptions reach the
        /// caller.
        /// </summary>
        private static void ComSet(object comObject, string propertyName, object value)
        {
            comObject.GetType().InvokeMember(
                propertyName,
                BindingFlags.SetProperty,
                null,
                comObject,
                [value]);
        }

        /// <summary>
        /// Moves every parts list on the sheet so that its anchor point lands on the target anchor.
        /// A list that fails is logged and skipped.
        /// </summary>
        private void RepositionPartsListOnSheet(Inventor.Sheet sheet)
        {
            ArgumentNullException.ThrowIfNull(sheet);

            if (sheet.PartsLists.Count == 0)
            {
                return;
            }

            // Parts list collections are 1-based, so the loop runs from 1 to Count inclusive.
            for (int listIndex = 1; listIndex <= sheet.PartsLists.Count; listIndex++)
            {
                Inventor.PartsList partsList = sheet.PartsLists[listIndex];
                try
                {
                    Inventor.Point2d targetPoint = GetPartsListAnchorPoint(sheet, partsList);
                    Inventor.Point2d currentPoint = GetCurrentPartsListAnchorPoint(partsList);
                    // Shifts Position by the gap between the target and current anchors, since the
                    // anchor need not be the Position point. Example: Position (10, 5), current
                    // anchor (12, 3), target (40, 2) gives a new Position of (38, 4).
                    Inventor.Point2d newPosition = m_host.InventorApp.TransientGeometry.CreatePoint2d(
                        partsList.Position.X + (targetPoint.X - currentPoint.X),
                        partsList.Position.Y + (targetPoint.Y - currentPoint.Y));
                    partsList.Position = newPosition;
                    m_host.Log($"Parts list repositioned on sheet '{sheet.Name}' to ({targetPoint.X:0.###}, {targetPoint.Y:0.###}).");
                }
                catch (COMException exception)
                {
                    m_host.Log($"Parts list repositioning failed on sheet '{sheet.Name}'.", exception);
                }
            }
        }
        private static readonly int[] StandardOrthographicOrientations =
        [
            10753,
            10754,
            10755,
            10756,
            10757,
            10758,
            10764,
        ];

        /// <summary>
        /// Shared by all instances and keyed by template path, ignoring case. A null value records
        /// a template whose info could not be read.
        /// </summary>
        private static readonly Dictionary<string, TemplateSheetInfo?> s_templateSheetInfoCache = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Path of the config file that UpdateDrawingResources loads its presets from.
        /// </summary>
        private string m_configPath = string.Empty;

        /// <summary>
        /// The add-in that loaded the module, set by Initialize.
        /// </summary>
        private IModuleHost? m_host;

        /// <summary>
        /// Shows a step on the application status bar. Null is shown as empty text, and failures
        /// are ignored so that status updates never interrupt the work.
        /// </summary>
        private void SetStatusBarText(string step)
        {
            try { m_host.InventorApp.StatusBarText = step ?? string.Empty; } catch { }
        }
    }
}
