/*
 * The partial DrawingModule class adds drawing commands to the host ribbon and reacts when a
 * drawing is saved. Initialize stores the host, settles the shared config path (moving a legacy
 * file if needed) and subscribes to DocumentSaving; Dispose detaches that handler.
 * GetRibbonButtons builds split buttons whose Execute delegates start the commands, and the last
 * child used is kept in the registry so the ribbon can show it first. On each drawing save the
 * config is read again; depending on its flags, the handler runs the copied-properties command
 * silently and then offers view-label updates through a review dialog. Helpers convert between
 * drawing options and category mappings, find or open model documents and build output paths that
 * avoid name collisions. The Model Dimensions command arranges selected dimensions, or retrieves
 * and arranges model dimensions per view, inside one undoable transaction.
 */
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Inventor;
using PropertyTools.Modules;
using DrawingModule.UI;
using Path = System.IO.Path;
using File = System.IO.File;

namespace DrawingModule;

/// <summary>
/// Ribbon-integrated module for generating and updating drawings.
/// </summary>
public sealed partial class DrawingModule : IPropertyToolsModule, IDisposable
{
    /// <summary>
    /// Builds the baseline mapping from the user's drawing options.
    /// </summary>
    private static CategoryTemplateMapping BuildOptionsFallbackMapping(MakeDrawingOptions options) =>
        new()
        {
            BaseViewShaded = options.BaseViewShaded,
            CreateBaseView = options.CreateBaseView,
            CreateSideView = options.CreateSideView,
            IsoViewShaded = options.IsoViewShaded,
            CreateIsoView = options.CreateIsoView,
            PlacePartsList = options.PlacePartsList,
            AutoDimension = options.AutoDimension,
            ModelDimensions = options.ModelDimensions,
            ApplyIsoExtentDimensions = options.ApplyIsoExtentDimensions,
            ViewLabelVisibility = options.ViewLabelVisibility,
            ShowProgress = options.ShowProgress,
            LayoutScaleMode = options.LayoutScaleMode switch
            {
                DrawingScaleModeOption.BestFit => "BestFit",
                DrawingScaleModeOption.DefinedInDrawing => "DefinedInDrawing",
                _ => "NsEnIso",
            },
            CreatePresentationSheet = options.CreatePresentationSheet,
            PresentationViewShaded = options.PresentationViewShaded,
            PresentationPartsList = options.PresentationPartsList,
            LayoutSheetName = options.LayoutSheetName,
            PresentationSheetName = options.PresentationSheetName,
            MakeIndividualProfileViews = options.MakeIndividualProfileViews,
            ProfilesHiddenLinesRemoved = options.ProfilesHiddenLinesRemoved,
            ProfilesOverridePrecision = options.ProfilesOverridePrecision,
            ProfilesPrecision = options.ProfilesPrecision,
            ProfilesBreakSymbolCount = options.ProfilesBreakSymbolCount,
            ProfilesBreakGapMm = options.ProfilesBreakGapMm,
            ProfilesBreakDisplayLevel = options.ProfilesBreakDisplayLevel,
            ProfilesBreakStructural = options.ProfilesBreakStructural,
            BreakView = options.ProfilesBreakView,
            BreakIsoView = options.ProfilesBreakIsoView,
            PlaceSheetMetalViews = options.PlaceSheetMetalViews,
            ShowFrontSideView = options.ShowFrontSideView,
            ShowFlatPatternView = options.ShowFlatPatternView,
            SheetMetalHiddenLinesRemoved = options.SheetMetalHiddenLinesRemoved,
            MakeScaleBigger = options.MakeScaleBigger,
            PlaceOtherPartViews = options.PlaceOtherPartViews,
            OtherPartsShowFrontSideView = options.OtherPartsShowFrontSideView,
            OtherPartsHiddenLinesRemoved = options.OtherPartsHiddenLinesRemoved,
            OtherPartsShowIsoView = options.OtherPartsShowIsoView,
            OtherPartsIsoShaded = options.OtherPartsIsoShaded,
            OtherPartsApplyIsoExtentDimensions = options.OtherPartsApplyIsoExtentDimensions,
            MakeOtherPartScaleBigger = options.MakeOtherPartScaleBigger,
            PlaceAssemblyViews = options.PlaceAssemblyViews,
            AssemblyShowFrontSideView = options.AssemblyShowFrontSideView,
            AssemblyHiddenLinesRemoved = options.AssemblyHiddenLinesRemoved,
            AssemblyShowIsoView = options.AssemblyShowIsoView,
            AssemblyIsoShaded = options.AssemblyIsoShaded,
            AssemblyApplyIsoExtentDimensions = options.AssemblyApplyIsoExtentDimensions,
            MakeAssemblyScaleBigger = options.MakeAssemblyScaleBigger,
        };

    /// <summary>
    /// Applies category overrides on top of the base options, preserving all other settings.
    /// </summary>
    private static MakeDrawingOptions ApplyCategoryOverrides(MakeDrawingOptions options, CategoryTemplateMapping overrides)
    {
        // Starts from the base options; every field assigned below replaces the matching option,
        // so only option fields not listed here keep their base values.
        var result = options;
        result.BaseViewShaded = overrides.BaseViewShaded;
        result.CreateBaseView = overrides.CreateBaseView;
        result.CreateSideView = overrides.CreateSideView;
        result.IsoViewShaded = overrides.IsoViewShaded;
        result.CreateIsoView = overrides.CreateIsoView;
        result.PlacePartsList = overrides.PlacePartsList;
        result.AutoDimension = overrides.AutoDimension;
        result.ModelDimensions = overrides.ModelDimensions;
        result.ApplyIsoExtentDimensions = overrides.ApplyIsoExtentDimensions;
        result.ViewLabelVisibility = overrides.ViewLabelVisibility;
        result.ShowProgress = overrides.ShowProgress;
        result.MakeIndividualProfileViews = overrides.MakeIndividualProfileViews;
        result.ProfilesHiddenLinesRemoved = overrides.ProfilesHiddenLinesRemoved;
        result.ProfilesOverridePrecision = overrides.ProfilesOverridePrecision;
        result.ProfilesPrecision = overrides.ProfilesPrecision;
        // The mapping holds the scale mode as text; ParseScaleMode compares it ignoring case, so
        // "bestfit" gives BestFit and any unknown or empty text gives NsEnIso, the same default
        // BuildOptionsFallbackMapping writes for unmatched enum values.
        result.LayoutScaleMode = ParseScaleMode(overrides.LayoutScaleMode);
        result.CreatePresentationSheet = overrides.CreatePresentationSheet;
        result.PresentationViewShaded = overrides.PresentationViewShaded;
        result.PresentationPartsList = overrides.PresentationPartsList;
        // A blank or whitespace sheet name in the category means unset, so the base name is kept;
        // e.g. an override of "  " with a base of "Layout" leaves "Layout".
        result.LayoutSheetName = string.IsNullOrWhiteSpace(overrides.LayoutSheetName) ? options.LayoutSheetName : overrides.LayoutSheetName;
        result.PresentationSheetName = string.IsNullOrWhiteSpace(overrides.PresentationSheetName) ? options.PresentationSheetName : overrides.PresentationSheetName;
        result.ProfilesBreakSymbolCount = overrides.ProfilesBreakSymbolCount;
        result.ProfilesBreakGapMm = overrides.ProfilesBreakGapMm;
        result.ProfilesBreakDisplayLevel = overrides.ProfilesBreakDisplayLevel;
        result.ProfilesBreakStructural = overrides.ProfilesBreakStructural;
        // The names differ between the two types: the mapping's BreakView and BreakIsoView feed
        // the options' ProfilesBreakView and ProfilesBreakIsoView, matching the reverse assignment
        // in BuildOptionsFallbackMapping.
        result.ProfilesBreakView = overrides.BreakView;
        result.ProfilesBreakIsoView = overrides.BreakIsoView;
        result.PlaceSheetMetalViews = overrides.PlaceSheetMetalViews;
        result.ShowFrontSideView = overrides.ShowFrontSideView;
        result.ShowFlatPatternView = overrides.ShowFlatPatternView;
        result.SheetMetalHiddenLinesRemoved = overrides.SheetMetalHiddenLinesRemoved;
        result.MakeScaleBigger = overrides.MakeScaleBigger;
        result.PlaceOtherPartViews = overrides.PlaceOtherPartViews;
        result.OtherPartsShowFrontSideView = overrides.OtherPartsShowFrontSideView;
        result.OtherPartsHiddenLinesRemoved = overrides.OtherPartsHiddenLinesRemoved;
        result.OtherPartsShowIsoView = overrides.OtherPartsShowIsoView;
        result.OtherPartsIsoShaded = overrides.OtherPartsIsoShaded;
        result.OtherPartsApplyIsoExtentDimensions = overrides.OtherPartsApplyIsoExtentDimensions;
        result.MakeOtherPartScaleBigger = overrides.MakeOtherPartScaleBigger;
        result.PlaceAssemblyViews = overrides.PlaceAssemblyViews;
        result.AssemblyShowFrontSideView = overrides.AssemblyShowFrontSideView;
        result.AssemblyHiddenLinesRemoved = overrides.AssemblyHiddenLinesRemoved;
        result.AssemblyShowIsoView = overrides.AssemblyShowIsoView;
        result.AssemblyIsoShaded = overrides.AssemblyIsoShaded;
        result.AssemblyApplyIsoExtentDimensions = overrides.AssemblyApplyIsoExtentDimensions;
        result.MakeAssemblyScaleBigger = overrides.MakeAssemblyScaleBigger;
        return result;
    }

    /// <summary>
    /// Parses a scale mode string back to the enum value.
    /// </summary>
    internal static DrawingScaleModeOption ParseScaleMode(string mode) =>
        string.Equals(mode, "BestFit", StringComparison.OrdinalIgnoreCase) ? DrawingScaleModeOption.BestFit :
        string.Equals(mode, "DefinedInDrawing", StringComparison.OrdinalIgnoreCase) ? DrawingScaleModeOption.DefinedInDrawing :
        DrawingScaleModeOption.NsEnIso;

    /// <summary>
    /// Finds an existing open document by path or opens a new one.
    /// </summary>
    private _Document? FindOrOpenDocument(string fullPath, out bool openedByUs)
    {
        // Defaults to false so every early return reports that nothing was opened here, letting
        // the caller tell an existing document from one this method opened.
        openedByUs = false;

        // Without a host there is no application to search or open through, so null is returned
        // and openedByUs stays false.
        if (m_host is null)
            return null;

        try
        {
            // Reuses a document that is already open when its full file name matches ignoring
            // case, so the same file is not opened a second time.
            foreach (_Document document in m_host.InventorApp.Documents)
            {
                // A single document whose FullFileName throws is skipped and the search goes on; a
                // failure enumerating the collection itself is swallowed by the outer catch and
                // falls through to opening the file.
                try
                {
                    if (string.Equals(document.FullFileName, fullPath, StringComparison.OrdinalIgnoreCase))
                        return document;
                }
                catch { }
            }
        }
        catch { }

        try
        {
            // Set before Open so the flag is already true when the freshly opened document is
            // returned.
            openedByUs = true;
            // The second argument false opens the document without showing a window.
            return m_host.InventorApp.Documents.Open(fullPath, false);
        }
        catch (Exception ex)
        {
            // An open failure is logged and reported as null instead of thrown, so the caller
            // decides how to go on.
            m_host?.Log($"Failed to open document: {fullPath}", ex);
            return null;
        }
    }

    /// <summary>
    /// Gets the output directory for a batch item.
    /// </summary>
    private static string GetOutputDirectoryForItem(BatchDocumentInfo item)
    {
        // Drawings go next to their source model; GetDirectoryName returns null for a root or
        // empty path, which becomes an empty string, so Path.Combine later yields a bare file
        // name.
        var dir = Path.GetDirectoryName(item.FullPath);
        return string.IsNullOrWhiteSpace(dir) ? string.Empty : dir;
    }

    /// <summary>
    /// Determines the drawing file extension based on the template path.
    /// </summary>
    private static string GetDrawingExtension(string templatePath) =>
        string.Equals(Path.GetExtension(templatePath), ".dwg", StringComparison.OrdinalIgnoreCase)
            ? ".dwg"
            : ".idw";

    /// <summary>
    /// Builds an output path with collision resolution, preserving the template's native format.
    /// </summary>
    private static string BuildOutputPath(string outputDirectory, BatchDocumentInfo item, CollisionResolution collisionResolution, string templatePath)
    {
        // The name comes from the item's FileName and drops its extension, e.g. "Bracket.ipt"
        // becomes "Bracket".
        var baseName = Path.GetFileNameWithoutExtension(item.FileName);
        // The drawing keeps the template's format: a ".dwg" template in any case gives ".dwg", and
        // every other extension, or none, gives ".idw".
        var ext = GetDrawingExtension(templatePath);
        var safeBaseName = baseName;
        // Each character the file system rejects is replaced with an underscore, e.g. "A:B"
        // becomes "A_B", so the combined path stays valid.
        foreach (var invalidChar in Path.GetInvalidFileNameChars())
            safeBaseName = safeBaseName.Replace(invalidChar, '_');

        var candidatePath = Path.Combine(outputDirectory, safeBaseName + ext);
        // Overwrite mode returns the plain name even when that file exists, so the existing
        // drawing is replaced.
        if (collisionResolution == CollisionResolution.OverwriteAll)
            return candidatePath;

        // In every other mode a free plain name is used as it is; numbering starts only once that
        // name is taken.
        if (!File.Exists(candidatePath))
            return candidatePath;

        // For skip-if-exists and continue-numbering, always use counter for deterministic naming
        for (var i = 2; i < 1000; i++)
        {
            // Suffixes start at 2: with Bracket.idw taken the first candidate is Bracket_2.idw,
            // then Bracket_3.idw, and so on up to Bracket_999.idw.
            var newPath = Path.Combine(outputDirectory, $"{safeBaseName}_{i}{ext}");
            if (!File.Exists(newPath))
                return newPath;
        }

        // If all 998 numbered names are taken, the occupied plain name is returned, so the caller
        // then targets a file that already exists.
        return candidatePath; // fallback
    }

    /// <inheritdoc />
    public string ModuleId => DrawingPanelDisplayName;

    /// <inheritdoc />
    public string DisplayName => DrawingPanelDisplayName;

    /// <inheritdoc />
    public void Initialize(IModuleHost host)
    {
        // Fails at once on a null host, because every command and the save handler rely on m_host.
        ArgumentNullException.ThrowIfNull(host);
        m_host = host;
        var sharedDir = host.GetConfigDirectory();
        // The config file is kept in the host's shared config directory, not in this module's own
        // folder.
        m_configPath = System.IO.Path.Combine(sharedDir, ModuleConfigFileName);

        // One-time migration from the legacy per-module folder.
        var legacyPath = System.IO.Path.Combine(host.GetModuleDirectory(ModuleId), ModuleConfigFileName);
        // Migration runs only when the shared file is missing and the legacy file exists, so an
        // existing shared config is never overwritten and later starts do nothing.
        if (!System.IO.File.Exists(m_configPath) && System.IO.File.Exists(legacyPath))
        {
            try
            {
                // The shared directory may not exist yet, and File.Move needs the target folder in
                // place.
                System.IO.Directory.CreateDirectory(sharedDir);
                System.IO.File.Move(legacyPath, m_configPath);
            }
            catch (Exception ex)
            {
                m_host!.Log("Drawing config migration failed; using legacy path.", ex);
                // If the move fails, the module goes on reading and writing the legacy file, so
                // the settings already saved are still used.
                m_configPath = legacyPath;
            }
        }
        m_host.Log($"Drawing module loaded. Config at {m_configPath}");
        // Subscribed last, once m_configPath is final, because the save handler loads its config
        // from that path.
        host.DocumentSaving += OnDocumentSaving;
    }

    /// <inheritdoc />
    public void Dispose()
    {
        // Removes the handler Initialize added; if Initialize never ran there is nothing to
        // detach.
        if (m_host is not null)
            m_host.DocumentSaving -= OnDocumentSaving;
    }

    /// <summary>
    /// Runs on each save the host reports; it ignores anything that is not a drawing, then runs two
    /// independent steps switched by the config, each with its own catch, so a failure in one
    /// neither stops the other nor escapes into the host's save.
    /// </summary>
    private void OnDocumentSaving(object? sender, DocumentSavingEventArgs e)
    {
        if (m_host is null)
        {
            m_host?.Log("OnDocumentSaving: host is null, skipping.");
            return;
        }

        if (e.Document is null)
        {
            m_host.Log("OnDocumentSaving: e.Document is null, skipping.");
            return;
        }

        m_host.Log($"OnDocumentSaving: document type={e.Document.DocumentType}, fullFileName={e.Document.FullFileName}");

        if (e.Document.DocumentType != DocumentTypeEnum.kDrawingDocumentObject)
        {
            m_host.Log("OnDocumentSaving: not a drawing document, skipping.");
            return;
        }

        // The cast holds because the type check above lets only drawing documents through.
        var drawingDoc = (DrawingDocument)e.Document;
        // The config is read from disk on every save, so changes made on the settings page apply
        // to the next save without reloading the module.
        var config = DrawingConfigStore.Load(m_configPath);
        m_host.Log($"OnDocumentSaving: UpdateCopiedPropertiesOnSave={config.UpdateCopiedPropertiesOnSave}, CheckViewLabelPosOnSave={config.CheckViewLabelPosOnSave}, configPath={m_configPath}");

        if (config.UpdateCopiedPropertiesOnSave)
        {
            try
            {
                m_host.Log("OnDocumentSaving: looking up UpdateCopiedModeliPropertiesCmd.");
                // Looks up by name the application's command that updates copied model
                // iProperties.
                var controlDef = m_host.InventorApp.CommandManager.ControlDefinitions["UpdateCopiedModeliPropertiesCmd"];
                m_host.Log($"OnDocumentSaving: controlDef found={controlDef is not null}, enabled={controlDef?.Enabled}");

                // When the command cannot be found, the step is only logged and the sheet update
                // below is skipped as well.
                if (controlDef is null)
                {
                    m_host.Log("OnDocumentSaving: controlDef not found, skipping Execute2.");
                }
                else
                {
                    // The current SilentOperation value is saved so the finally block restores
                    // exactly what was set before, even if Execute2 throws.
                    var silentOp = m_host.InventorApp.SilentOperation;
                    // Silent operation suppresses the command's dialogs, so the save is not
                    // interrupted by prompts.
                    m_host.InventorApp.SilentOperation = true;
                    try
                    {
                        // Execute2(true) runs the command synchronously, so the property update is
                        // finished before the sheet is refreshed.
                        controlDef.Execute2(true);
                    }
                    finally
                    {
                        m_host.InventorApp.SilentOperation = silentOp;
                    }

                    m_host.Log("OnDocumentSaving: Execute2 completed, updating active sheet.");
                    // Only the active sheet is updated here; other sheets are left as they are.
                    drawingDoc.ActiveSheet.Update();
                    m_host.Log("OnDocumentSaving: ActiveSheet.Update() completed.");
                }
            }
            catch (Exception ex)
            {
                // Any failure in this step is only logged, so the save goes ahead and the label
                // check below still runs.
                m_host.Log("Update copied model properties on save failed.", ex);
            }
        }

        if (config.CheckViewLabelPosOnSave)
        {
            try
            {
                m_host.Log("OnDocumentSaving: checking for view label Pos number updates.");
                // Collects the proposed label changes without applying them; nothing changes
                // unless the user agrees to both the question and the review dialog below.
                var actions = BuildUpdateViewActions(drawingDoc);
                m_host.Log($"OnDocumentSaving: found {actions.Count} pending view label update(s).");
                if (actions.Count > 0)
                {
                    // The user is asked first; choosing No lets the save continue with labels
                    // unchanged.
                    var result = MessageBox.Show(
                        "There are potential view label Pos number updates pending.\n\nRun Update views now before saving?",
                        "View label updates pending",
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Question);

                    if (result == DialogResult.Yes)
                    {
                        // The review dialog lists every proposed action and lets the user clear
                        // the ones they do not want; it is disposed when this block ends.
                        using var dlg = new DrawingActionReviewDialog(
                            UpdateViewsButtonLabel,
                            "Review the proposed base-view label updates before committing them. Clear any action you do not want to apply.",
                            actions);

                        if (dlg.ShowDialog() == DialogResult.OK)
                        {
                            // Only the actions still selected are applied, in the dialog's order;
                            // an action whose Apply is null is skipped.
                            foreach (var action in dlg.SelectedActions)
                                action.Apply?.Invoke();
                            m_host.Log("OnDocumentSaving: view label updates applied.");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // As with the first step, a failure is logged and swallowed so the save itself
                // goes on.
                m_host.Log("Check view label updates on save failed.", ex);
            }
        }
    }

    /// <inheritdoc />
    public IReadOnlyList<ModuleButtonDescriptor> GetRibbonButtons()
    {
        // Last-used split children are read from the registry each time the buttons are built, so
        // every split button starts on the child the user chose most recently.
        var lastUsedMakeDrawingButton = DrawingRegistryOptions.LoadString(DrawingRegistryOptions.LastUsedMakeDrawingButtonValueName);
        var lastUsedDimensionButton = DrawingRegistryOptions.LoadString(DrawingRegistryOptions.LastUsedDimensionButtonValueName);

        return
        [
            new ModuleButtonDescriptor
            {
                // The remembered child and the registry value name are passed to the host through
                // the PreferredSplitChild properties; these value names must match the ones
                // RememberLastUsedSplitChild writes.
                InternalName = ExtentDimensionButtonInternalName,
                Label = ExtentDimensionButtonLabel,
                Tooltip = ExtentDimensionButtonTooltip,
                Description = ExtentDimensionButtonDescription,
                IconFilePath = GetRibbonIconPath("Dimensions.png"),
                RibbonPanelName = DrawingPanelDisplayName,
                RibbonPanelInternalName = DrawingPanelInternalName,
                Execute = ApplyExtentDimensionsToSelectedViews,
                ShouldEnable = documentHint => (documentHint as _Document)?.DocumentType == DocumentTypeEnum.kDrawingDocumentObject,
                PreferredSplitChildInternalName = lastUsedDimensionButton,
                PreferredSplitChildRegistryValueName = DrawingRegistryOptions.LastUsedDimensionButtonValueName,
                SplitSubButtons =
                [
                    new ModuleButtonDescriptor
                    {
                        // Model Dimensions sits in the dimensions split button and, like its
                        // parent, is enabled only for drawing documents.
                        InternalName = ModelDimensionsButtonInternalName,
                        Label = ModelDimensionsButtonLabel,
                        Tooltip = ModelDimensionsButtonTooltip,
                        Description = ModelDimensionsButtonDescription,
                        IconFilePath = GetRibbonIconPath("Dimensions.png"),
                        RibbonPanelName = DrawingPanelDisplayName,
                        RibbonPanelInternalName = DrawingPanelInternalName,
                        Execute = ApplyModelDimensionArrangement,
                        ShouldEnable = documentHint => (documentHint as _Document)?.DocumentType == DocumentTypeEnum.kDrawingDocumentObject,
                    },
                ],
            },
            new ModuleButtonDescriptor
            {
                InternalName = MakeDrawingButtonInternalName,
                Label = MakeDrawingButtonLabel,
                Tooltip = MakeDrawingButtonTooltip,
                Description = MakeDrawingButtonDescription,
                IconFilePath = GetRibbonIconPath("MakeDrawing.png"),
                RibbonPanelName = DrawingPanelDisplayName,
                RibbonPanelInternalName = DrawingPanelInternalName,
                UseLargeIcon = false,
                Execute = CreateDrawing,
                PlaceInEnvironmentTabs = true,
                EnvironmentTabFilter = DocumentTabFilter.DrawingDocument,
                ShouldEnable = documentHint => IsSupportedDocumentOrDrawing(documentHint as _Document),
                ShouldDisplayInRibbon = documentHint => (documentHint as _Document)?.DocumentType == DocumentTypeEnum.kDrawingDocumentObject,
                PreferredSplitChildInternalName = lastUsedMakeDrawingButton,
                PreferredSplitChildRegistryValueName = DrawingRegistryOptions.LastUsedMakeDrawingButtonValueName,
                SplitSubButtons =
                [
                    new ModuleButtonDescriptor
                    {
                        // The batch child is enabled only for assemblies, while its parent accepts
                        // parts, assemblies or drawings through IsSupportedDocumentOrDrawing and
                        // is displayed in the ribbon only for drawings.
                        InternalName = MakeDrawingsButtonInternalName,
                        Label = MakeDrawingsButtonLabel,
                        Tooltip = MakeDrawingsButtonTooltip,
                        Description = MakeDrawingsButtonDescription,
                        IconFilePath = GetRibbonIconPath("MakeDrawing.png"),
                        RibbonPanelName = DrawingPanelDisplayName,
                        RibbonPanelInternalName = DrawingPanelInternalName,
                        UseLargeIcon = false,
                        Execute = CreateBatchDrawings,
                        ShouldEnable = documentHint => (documentHint as _Document)?.DocumentType == DocumentTypeEnum.kAssemblyDocumentObject,
                    },
                ],
            },
            new ModuleButtonDescriptor
            {
                InternalName = UpdateViewsButtonInternalName,
                Label = UpdateViewsButtonLabel,
                Tooltip = UpdateViewsButtonTooltip,
                Description = UpdateViewsButtonDescription,
                IconFilePath = GetRibbonIconPath("UpdateViewLabels.png"),
                RibbonPanelName = DrawingPanelDisplayName,
                RibbonPanelInternalName = DrawingPanelInternalName,
                UseLargeIcon = false,
                PlaceInEnvironmentTabs = true,
                EnvironmentTabFilter = DocumentTabFilter.DrawingDocument,
                Execute = UpdateViews,
                ShouldEnable = documentHint => (documentHint as _Document)?.DocumentType == DocumentTypeEnum.kDrawingDocumentObject,
                ShouldDisplayInRibbon = documentHint => (documentHint as _Document)?.DocumentType == DocumentTypeEnum.kDrawingDocumentObject,
            },
            new ModuleButtonDescriptor
            {
                InternalName = UpdateDrawingResourcesButtonInternalName,
                Label = UpdateDrawingResourcesButtonLabel,
                Tooltip = UpdateDrawingResourcesButtonTooltip,
                Description = UpdateDrawingResourcesButtonDescription,
                IconFilePath = GetRibbonIconPath("DrawingResources.png"),
                RibbonPanelName = DrawingPanelDisplayName,
                RibbonPanelInternalName = DrawingPanelInternalName,
                UseLargeIcon = false,
                Execute = UpdateDrawingResources,
                ShouldEnable = documentHint => (documentHint as _Document)?.DocumentType == DocumentTypeEnum.kDrawingDocumentObject,
            },
        ];
    }

    /// <inheritdoc />
    public Control? CreateSettingsPage()
    {
        // The settings page gets the config path, the default template folder and the application,
        // which is null if Initialize has not run.
        var page = new DrawingSettingsPage(m_configPath, GetDefaultDrawingTemplateDirectory(), m_host?.InventorApp);
        // Wire up template-definition reading
        page.SetReadDefinitionsCallback(path => ReadTemplateDefinitions(path));
        return page;
    }

    private void RememberLastUsedMakeDrawingButton(string internalName)
    {
        // The feature name appears only in log text; the value name is the registry key
        // GetRibbonButtons reads back.
        RememberLastUsedSplitChild("Make drawing", DrawingRegistryOptions.LastUsedMakeDrawingButtonValueName, internalName);
    }

    private void RememberLastUsedDimensionButton(string internalName)
    {
        RememberLastUsedSplitChild("Dimensions", DrawingRegistryOptions.LastUsedDimensionButtonValueName, internalName);
    }

    private void RememberLastUsedSplitChild(string featureName, string valueName, string internalName)
    {
        try
        {
            // Skips the write when the stored value already equals the name under an ordinal
            // comparison, which avoids a registry write and a log line on every click.
            if (string.Equals(DrawingRegistryOptions.LoadString(valueName), internalName, StringComparison.Ordinal))
                return;

            DrawingRegistryOptions.SaveString(valueName, internalName);
            m_host?.Log($"Remembered last-used {featureName} button: {internalName}");
        }
        catch (Exception ex)
        {
            // A registry failure is logged, not thrown, so remembering the button never blocks the
            // command that called it.
            m_host?.Log($"Failed to remember last-used {featureName} button.", ex);
        }
    }

    /// <summary>
    /// Searches the module folder, its Resources subfolder, then Resources one and two levels up,
    /// and returns the first full path that exists.
    /// </summary>
    private string GetRibbonIconPath(string fileName)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(fileName);

        var moduleDir = m_host!.GetModuleDirectory(ModuleId);
        var possibleDirs = new[]
        {
            moduleDir,
            Path.Combine(moduleDir, "Resources"),
            Path.Combine(moduleDir, "..", "Resources"),
            Path.Combine(moduleDir, "..", "..", "Resources"),
        };

        foreach (var dir in possibleDirs)
        {
            // GetFullPath resolves the ".." parts, so the path returned is absolute and
            // normalised.
            var fullPath = Path.GetFullPath(Path.Combine(dir, fileName));
            if (File.Exists(fullPath))
                return fullPath;
        }

        // When no candidate exists, the path under the parent's Resources folder is returned
        // anyway, so the caller always gets a path even if the icon file is missing.
        return Path.GetFullPath(Path.Combine(possibleDirs[2], fileName));
    }

    private bool IsSupportedDocumentOrDrawing(_Document? documentHint)
    {
        // The ribbon's hint is used when present; otherwise the active document is checked, and
        // when neither exists the null document gives false.
        var document = documentHint ?? m_host?.InventorApp.ActiveDocument;
        return document?.DocumentType is DocumentTypeEnum.kAssemblyDocumentObject
            or DocumentTypeEnum.kPartDocumentObject
            or DocumentTypeEnum.kDrawingDocumentObject;
    }

    private static Dictionary<string, string> CollectPromptValues(TitleBlock titleBlock)
    {
        // Prompt names are matched ignoring case, so "Title" and "TITLE" count as one prompt.
        var promptValues = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var info in GetPromptTextBoxes(titleBlock.Definition))
        {
            // When the same prompt appears in several text boxes, the first box's value wins and
            // later ones are ignored.
            if (promptValues.ContainsKey(info.PromptName))
                continue;

            try
            {
                // A null result text is stored as empty, so every prompt found has a non-null
                // value.
                promptValues[info.PromptName] = titleBlock.GetResultText(info.TextBox) ?? string.Empty;
            }
            catch (COMException)
            {
                // If the title block cannot give a box's result text, the prompt is still recorded
                // with an empty value instead of being dropped.
                promptValues[info.PromptName] = string.Empty;
            }
        }

        return promptValues;
    }

    /// <summary>
    /// Lets the user pick one drawing view; it returns a one-item list on success and an empty list
    /// otherwise, so callers only need to test Count.
    /// </summary>
    private List<DrawingView> PromptForDrawingViewSelection(string statusText)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(statusText);

        try
        {
            // Pick limits the selection to drawing views; any result that is not a DrawingView
            // falls through to the empty list.
            if (m_host!.InventorApp.CommandManager.Pick(SelectionFilterEnum.kDrawingViewFilter, statusText) is DrawingView drawingView)
                return [drawingView];
        }
        catch (Exception ex)
        {
            // A failed pick is logged and treated like no selection rather than thrown.
            m_host.Log("Interactive drawing-view selection failed.", ex);
        }

        return [];
    }

    /// <summary>
    /// Selected general dimensions are arranged as they stand; otherwise model dimensions are
    /// retrieved into the selected or picked views and arranged there, each path in a single
    /// undoable transaction.
    /// </summary>
    private void ApplyModelDimensionArrangement()
    {
        // Unlike the helpers, this entry point throws when the module was never initialised.
        if (m_host is null)
            throw new InvalidOperationException("The Drawing module has not been initialized.");

        // Recorded before any check, so the dimensions split button remembers this child even if
        // the command then exits early.
        RememberLastUsedDimensionButton(ModelDimensionsButtonInternalName);

        // A document that is not a drawing only gets a message; nothing is changed.
        if (m_host.InventorApp.ActiveDocument as DrawingDocument is not { } drawingDocument)
        {
            MessageBox.Show(
                "Model Dimensions is only available for drawing documents.",
                DrawingPanelDisplayName,
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
            return;
        }

        try
        {
            // Pass 1: explicitly selected general dimensions — arrange all of them.
            var selectedDimensions = GetSelectedDimensions(drawingDocument.SelectSet);
            // Selected dimensions take priority: when any are selected, views are ignored and no
            // model dimensions are retrieved.
            if (selectedDimensions.Count > 0)
            {
                // The transaction groups every change under the button label, so one undo reverses
                // the whole command.
                var transaction = m_host.InventorApp.TransactionManager.StartTransaction(
                    (_Document)drawingDocument,
                    ModelDimensionsButtonLabel);

                try
                {
                    // The count arranged may be lower than the number selected; both are only
                    // logged.
                    var arranged = ArrangeDimensionsOnSheet(drawingDocument.ActiveSheet, selectedDimensions);
                    m_host.Log($"Model Dimensions: arranged {arranged} of {selectedDimensions.Count} selected dimension(s).");
                    // A failed sheet update is ignored so the arranged dimensions are still
                    // committed.
                    try { drawingDocument.ActiveSheet.Update(); } catch { }
                    transaction.End();
                }
                catch
                {
                    // On failure the transaction is aborted so the partial changes are undone, and
                    // the exception is rethrown to the outer handler that shows it.
                    try { transaction.Abort(); } catch { }
                    throw;
                }

                // Returning here keeps pass 2 from running after pass 1.
                return;
            }

            // Pass 2: retrieve every model dimension into the selected drawing view(s)
            // and arrange them.
            var selectedViews = GetSelectedDrawingViews(drawingDocument.SelectSet);
            // Without selected views the user is asked to pick one; cancelling ends the command
            // before any transaction starts.
            if (selectedViews.Count == 0)
            {
                selectedViews = PromptForDrawingViewSelection(
                    "Select view to arrange model dimensions");

                if (selectedViews.Count == 0)
                    return;
            }

            var txn = m_host.InventorApp.TransactionManager.StartTransaction(
                (_Document)drawingDocument,
                ModelDimensionsButtonLabel);
            try
            {
                var retrieved = 0;
                var arranged = 0;

                // Each view has its own try, so a failing view is logged and the remaining views
                // are still processed inside the same transaction.
                foreach (var drawingView in selectedViews)
                {
                    try
                    {
                        // Retrieval comes before arranging so the newly added model dimensions are
                        // part of the arrangement.
                        retrieved += RetrieveModelDimensions(drawingView);
                        arranged += ArrangeDimensionsForView(drawingView);
                    }
                    catch (Exception ex)
                    {
                        m_host.Log($"Model Dimensions failed for view '{drawingView.Name}'.", ex);
                    }
                }

                // Example: two views retrieving 5 and 3 and arranging 4 and 3 log "arranged 7
                // dimension(s) across 2 view(s); 8 retrieved".
                m_host.Log($"Model Dimensions complete: arranged {arranged} dimension(s) across {selectedViews.Count} view(s); {retrieved} retrieved.");
                try { drawingDocument.ActiveSheet.Update(); } catch { }
                txn.End();
            }
            catch
            {
                // Any failure outside the per-view handling aborts the whole transaction and is
                // rethrown to the outer handler.
                try { txn.Abort(); } catch { }
                throw;
            }
        }
        catch (Exception ex)
        {
            // Failures from either pass, including those before a transaction starts, are logged
            // and shown to the user, so the command never throws into the host.
            m_host.Log("Model Dimensions failed.", ex);
            MessageBox.Show(
                $"Could not arrange Model Dimensions:\n{ex.Message}",
                DrawingPanelDisplayName,
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Runs the same retrieve-then-arrange steps as pass 2 for the given views, but without its own
    /// transaction, counts or selection prompt.
    /// </summary>
    private void ApplyModelDimensionsToViews(IEnumerable<DrawingView> drawingViews)
    {
        foreach (var drawingView in drawingViews)
        {
            try
            {
                RetrieveModelDimensions(drawingView);
                ArrangeDimensionsForView(drawingView);
            }
            catch (Exception ex)
            {
                // m_host must already be set here; a failing view is logged and the loop moves on
                // to the next one.
                m_host!.Log($"Model Dimensions failed for view '{drawingView.Name}'.", ex);
            }
        }
    }
}
