/*
 * Proposes and applies updates to an open assembly drawing, bringing its part views back in line
 * with the parts list. AugmentDrawing finds the assembly behind the drawing and gathers options.
 * It then builds a list of proposed actions, lets the user clear some in a review dialog, and runs
 * the remaining actions' Apply delegates in order. For each of the four sheet groups (profiles,
 * sheet metal, other parts, assemblies), BuildDrawingAugmentationActions first adds deletions for
 * position-labelled base views whose referenced file is absent from the parts list, then adds
 * creations for listed parts that have no base view yet. Each action captures its views, documents
 * and options in a closure, so the drawing is untouched until Apply runs. After the pass,
 * generated sheets with no position-labelled base view are reported, and the previously active
 * sheet is reactivated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.IO;
using System.Windows.Forms;
using DrawingModule.UI;
using DrawingModule;
using Inventor;
using PropertyTools.Modules;

namespace DrawingModule;

public sealed partial class DrawingModule : IPropertyToolsModule, IDisposable
{
    private const String ModuleConfigFileName = "Drawing_config.xml";
    /// <summary>
    /// Also used as the caption of the message boxes shown when augmentation stops early.
    /// </summary>
    private const String DrawingPanelDisplayName = "Drawing";
    private const String DrawingPanelInternalName = "Drawing:Drawing:Panel";
    private const String ExtentDimensionButtonInternalName = "Drawing:Drawing:ExtentDimension";
    private const String ExtentDimensionButtonLabel = "Extent Dimension";
    private const String ExtentDimensionButtonTooltip = "Applies outer extent dimensions to the selected drawing views.";
    private const String ExtentDimensionButtonDescription =
        "Adds the overall width and height dimensions to the selected views, or to the first two non-isometric views when none are selected. Best-effort: curved geometry may not always produce a perfect result.";
    private const String ModelDimensionsButtonInternalName = "Drawing:Drawing:ModelDimensions";
    private const String ModelDimensionsButtonLabel = "Model Dimensions";
    private const String ModelDimensionsButtonTooltip = "Retrieves the model dimensions into the selected drawing view.";
    private const String ModelDimensionsButtonDescription =
        "Brings the dimensions defined in the model into the drawing and arranges them for a tidy layout.";
    private const String MakeDrawingButtonInternalName = "Drawing:Drawing:MakeDrawing";
    private const String MakeDrawingButtonLabel = "Make one drawing";
    private const String MakeDrawingButtonTooltip = "Creates one drawing with multiple views and sheets from the configured template.";
    private const String MakeDrawingButtonDescription =
        "Builds a drawing for the active model from the template, with the views, sheets, and resources you have configured. On an open drawing it proposes view updates instead of creating a new file.";
    private const String MakeDrawingsButtonInternalName = "Drawing:Drawing:MakeDrawings";
    private const String MakeDrawingsButtonLabel = "Make drawings";
    private const String MakeDrawingsButtonTooltip = "Creates one drawing file per model file referenced by the active assembly.";
    private const String MakeDrawingsButtonDescription =
        "Batch-creates a drawing for every document in the active assembly in a single pass, using the same configured template and view settings.";
    private const String UpdateViewsButtonInternalName = "Drawing:Drawing:UpdateViews";
    private const String UpdateViewsButtonLabel = "Update views";
    private const String UpdateViewsButtonTooltip = "Renumbers the position labels on base views to match the parts list.";
    private const String UpdateViewsButtonDescription =
        "Checks the position labels on base views across all sheets and updates them so they agree with the current parts list.";
    private const String UpdateDrawingResourcesButtonInternalName = "Drawing:Drawing:UpdateDrawingResources";
    private const String UpdateDrawingResourcesButtonLabel = "Update drawing resources";
    private const String UpdateDrawingResourcesButtonTooltip = "Updates the title block, border, and styles in the active drawing from a template preset.";
    private const String UpdateDrawingResourcesButtonDescription =
        "Refreshes the drawing's title block, border, and styles from a configured template so they match your company standard.";
    private const Double DefaultScale = 1.0d;
    /// <summary>
    /// Fraction of the target sheet dimension reserved as margin around the views/labels (e.g. 0.08 = 8%).
    /// </summary>
    private const Double LayoutMarginFactor = 0.08;
    private const Double LayoutNoPartsListUsableWidthFactor = 2.0d / 3.0d;
    private const Double PresentationPartsListCenterXFactor = 0.4;
    private const Double LayoutScaleReductionFactor = 0.8;
    /// <summary>
    /// Fraction of the target sheet dimension reserved as spacing between adjacent views (e.g. 0.06 = 6%).
    /// </summary>
    private const Double LayoutSpacingFactor = 0.06;
    private const Double OuterDimensionOffset = 1.0;
    private const Double ProjectedViewSpacingMultiplier = 1.5;
    private const Double ProbeViewSpacing = 5.0;
    private const Double MinimumViewGap = 2.0;
    private const Double ProfileGridCellPaddingFactor = 0.04;
    private const Double ProfileDimensionMargin = 3.0;
    private const Double MinimumProfileRowHeight = 4.0;
    /// <summary>
    /// Used both to choose sheets for the obsolete-view scan and for the empty-sheet warning; the
    /// other two groups are written inline as "Other parts" and "Assemblies", so renaming a group
    /// means changing every place that names it.
    /// </summary>
    private const String ProfilesSheetBaseName = "Profiles";
    private const String SheetMetalSheetBaseName = "Sheet metal";
    private const Double MinimumScale = 0.001;
    private const Double MaximumScale = 1000.0;
    /// <summary>
    /// Multiplier over the target sheet dimension that a view bounding box must stay within
    /// before the layout is considered unusable and needs recalculation.
    /// </summary>
    private const Double ScaleOversizeToleranceFactor = 1.5;
    private const Double BreakSymbolScale = 0.5;
    private const Double BreakSymbolSize = 5.0;

    /// <summary>
    /// Entry point for an already open drawing. Each step can end the method quietly: no assembly,
    /// a cancelled options dialog, no proposals, or a cancelled review. The drawing is only changed
    /// after the review dialog returns OK.
    /// </summary>
    private void AugmentDrawing(DrawingDocument drawingDocument)
    {
        ArgumentNullException.ThrowIfNull(drawingDocument);

        // A null result means the drawing is not tied to an assembly, so nothing can be compared
        // against a parts list and the user is told why.
        AssemblyDocument? assemblyDocument = ResolvePrimaryAssemblyForDrawing(drawingDocument);
        if (assemblyDocument is null)
        {
            MessageBox.Show(
                "This is only applicable to assembly drawings.",
                DrawingPanelDisplayName,
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
            return;
        }

        // The configuration is reloaded from disk on every call, so edits made since the last run
        // are picked up.
        var config = DrawingConfigStore.Load(m_configPath);
        CategoryTemplateMapping defaults = ResolveMakeOneDrawingDefaults(config);
        String? resolvedTemplatePath = ResolveTemplatePath(defaults.TemplatePath);
        var drawingTemplatePaths = GetDrawingTemplatePaths(resolvedTemplatePath);

        // If the configured template does not resolve, the first available template path is used
        // instead; if there is none, the path is blank and the options dialog receives an empty
        // default.
        defaults.TemplatePath = !String.IsNullOrWhiteSpace(resolvedTemplatePath)
            ? resolvedTemplatePath
            : drawingTemplatePaths.FirstOrDefault() ?? String.Empty;

        // The presentation path only decides whether the dialog offers the presentation option; it
        // is not passed on to the action builder.
        var presentationTemplatePath = GetMatchingPresentationDocumentPath(assemblyDocument);
        var optionsResult = ShowMakeDrawingOptionsDialog(
            hasPresentationDocument: !String.IsNullOrWhiteSpace(presentationTemplatePath),
            templatePaths: drawingTemplatePaths,
            defaults: defaults, isAssemblyDocument: true, forExistingDrawing: true);
        // A null options result means the user cancelled the dialog.
        if (optionsResult == null)
        {
            return;
        }

        // Proposals are built from a read-only scan; none of them has touched the drawing yet.
        List<DrawingProposedAction> proposedActions = BuildDrawingAugmentationActions(drawingDocument, assemblyDocument, optionsResult.Value);
        if (proposedActions.Count == 0)
        {
            MessageBox.Show(
                "No drawing changes were proposed for the selected options.",
                DrawingPanelDisplayName,
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
            return;
        }

        // The using declaration disposes the dialog when the method returns, after SelectedActions
        // has been copied out below.
        using var review = new DrawingActionReviewDialog(
            "Make drawing",
            "Review the proposed drawing updates before committing them. Clear any action you do not want to apply.",
            proposedActions);
        if (review.ShowDialog() != DialogResult.OK)
        {
            return;
        }

        // The active sheet name is read before any action runs, because deletions can remove
        // sheets and creations can switch the active sheet.
        String? originalSheetName = TryGetActiveSheet(drawingDocument)?.Name;
        // Copied to a list so the apply loop does not depend on the dialog's collection. It can be
        // empty if the user cleared every action; then the loop does nothing, but the warning and
        // the sheet restore still run.
        List<DrawingProposedAction> selectedActions = review.SelectedActions.ToList();
        // The progress window is created only when the option is set and at least one action is
        // selected. Otherwise progressScreen stays null, and the null-conditional calls below skip
        // reporting.
        using var progressScreen = (optionsResult.Value.ShowProgress && selectedActions.Count > 0)
            ? new MakeDrawingProgressScreen(selectedActions.Count)
            : null;
        if (progressScreen is not null)
        {
            // Mirror the dialog's current step in Inventor's own status bar so progress remains
            // visible for the whole apply pass even before the progress window is refreshed.
            progressScreen.StatusCallback = step =>
            {
                // Any failure while writing the status bar is swallowed so that progress display
                // can never stop the apply pass.
                try { m_host.InventorApp.StatusBarText = step ?? String.Empty; }
                catch { }
            };
            // Owned by Inventor's main window so the progress screen stays in front of it while
            // actions run.
            progressScreen.Show(new MainWindowHandle(m_host.InventorApp.MainFrameHWND));
            progressScreen.Refresh();
        }

        // Actions run in the order they were proposed, so every deletion runs before any creation.
        // An exception thrown by an Apply leaves the method at that point, skipping the later
        // actions, the empty-sheet warning, the sheet restore and the status bar reset.
        foreach (DrawingProposedAction action in selectedActions)
        {
            progressScreen?.ReportStep(action.Summary);
            // An action without an Apply delegate is still reported as a progress step but changes
            // nothing.
            action.Apply?.Invoke();
        }

        // Runs after every action, because both deletions and creations change which generated
        // sheets still hold part views.
        WarnAboutPotentiallyEmptySheets(drawingDocument);

        // The original sheet is looked up by name because the Sheet object may no longer exist. If
        // a deletion removed that sheet, the first sheet is activated instead. If no sheet was
        // active at the start, the active sheet is left as the last action left it.
        if (!String.IsNullOrWhiteSpace(originalSheetName))
        {
            var originalSheet = TryGetSheetByName(drawingDocument, originalSheetName);
            if (originalSheet != null)
            {
                ActivateSheet(originalSheet);
            }
            else
            {
                Sheet? firstSheet = GetFirstSheet(drawingDocument);
                if (firstSheet != null)
                {
                    ActivateSheet(firstSheet);
                }
            }
        }

        // Clears the step text that the progress callback mirrored into the status bar.
        try { m_host.InventorApp.StatusBarText = String.Empty; }
        catch { }
    }

    /// <summary>
    /// Builds all proposals without changing the drawing. Example: the parts list holds A and B,
    /// and the Profiles sheets have base views for A and C. C's file is not among the live paths,
    /// so a delete action is added for C. B's label has no base view, so a create action is added
    /// for B if ShouldCreateMissingCandidate allows it and MakeIndividualProfileViews is set.
    /// </summary>
    private List<DrawingProposedAction> BuildDrawingAugmentationActions(
        DrawingDocument drawingDocument,
        AssemblyDocument assemblyDocument,
        MakeDrawingOptions options)
    {
        ArgumentNullException.ThrowIfNull(drawingDocument);
        ArgumentNullException.ThrowIfNull(assemblyDocument);

        var actions = new List<DrawingProposedAction>();

        // Remove views for parts that are no longer in the parts list
        AddObsoleteViewRemovalActions(
            actions,
            drawingDocument,
            groupBaseName: ProfilesSheetBaseName,
            liveDocumentPaths: GetLiveDocumentPaths(CollectProfilePartsFromDrawing(drawingDocument)),
            typeLabel: "profile");
        AddObsoleteViewRemovalActions(
            actions,
            drawingDocument,
            groupBaseName: SheetMetalSheetBaseName,
            liveDocumentPaths: GetLiveDocumentPaths(CollectSheetMetalPartsFromDrawing(drawingDocument)),
            typeLabel: "sheet metal");
        AddObsoleteViewRemovalActions(
            actions,
            drawingDocument,
            groupBaseName: "Other parts",
            liveDocumentPaths: GetLiveDocumentPaths(CollectOtherPartsFromDrawing(drawingDocument)),
            typeLabel: "part");
        AddObsoleteViewRemovalActions(
            actions,
            drawingDocument,
            groupBaseName: "Assemblies",
            liveDocumentPaths: GetLiveDocumentPaths(CollectAssemblyPartsFromDrawing(drawingDocument)),
            typeLabel: "assembly");

        // Add views for new parts not yet on the drawing
        var profileCandidates = GetMissingProfileCandidates(drawingDocument, options, assemblyDocument, actions);
        AddMissingViewActions(actions, profileCandidates, options.MakeIndividualProfileViews);

        var sheetMetalCandidates = GetMissingSheetMetalCandidates(drawingDocument, options, assemblyDocument, actions);
        AddMissingViewActions(actions, sheetMetalCandidates, options.PlaceSheetMetalViews);

        var otherPartCandidates = GetMissingOtherPartCandidates(drawingDocument, options, assemblyDocument, actions);
        AddMissingViewActions(actions, otherPartCandidates, options.PlaceOtherPartViews);

        var assemblyCandidates = GetMissingAssemblyCandidates(drawingDocument, options, assemblyDocument, actions);
        AddMissingViewActions(actions, assemblyCandidates, options.PlaceAssemblyViews);

        return actions;
    }

    /// <summary>
    /// Scans only sheets in the given group and only base views whose name passes
    /// LooksLikePositionLabel, so other views are never proposed for deletion. A view is proposed
    /// when its referenced file path is not in liveDocumentPaths. When the drawing has no
    /// parts-list sheet, the Collect methods return empty lists, so the set is empty and every
    /// position-labelled base view with a resolvable reference in the group is proposed.
    /// </summary>
    private void AddObsoleteViewRemovalActions(
        List<DrawingProposedAction> actions,
        DrawingDocument drawingDocument,
        String groupBaseName,
        HashSet<String> liveDocumentPaths,
        String typeLabel)
    {
        ArgumentNullException.ThrowIfNull(actions);
        ArgumentNullException.ThrowIfNull(drawingDocument);
        ArgumentException.ThrowIfNullOrWhiteSpace(groupBaseName);
        ArgumentNullException.ThrowIfNull(liveDocumentPaths);
        ArgumentException.ThrowIfNullOrWhiteSpace(typeLabel);

        // Read once before the loop, so every delete proposal carries the save advice according to
        // the state at proposal time.
        var isDocumentDirty = IsDocumentDirty(drawingDocument);
        foreach (Sheet sheet in drawingDocument.Sheets)
        {
            if (!IsSheetInGroup(sheet, groupBaseName))
            {
                continue;
            }

            foreach (DrawingView drawingView in sheet.DrawingViews)
            {
                if (!IsBaseView(drawingView))
                {
                    continue;
                }

                String displayName = GetViewDisplayName(drawingView);
                if (!LooksLikePositionLabel(displayName))
                {
                    continue;
                }

                // A view whose referenced document cannot be resolved is kept, because there is no
                // path to compare. The live path sets are built with OrdinalIgnoreCase, so a path
                // that differs only in letter case still counts as present.
                Document? referencedDocument = TryGetReferencedDocument(drawingView);
                if (referencedDocument == null || liveDocumentPaths.Contains(referencedDocument.FullFileName))
                {
                    continue;
                }

                // The local copy and the connected-view list are fixed when the proposal is made.
                // Apply later deletes exactly this set, even if views are added to the sheet in
                // between.
                DrawingView viewCapture = drawingView;
                List<DrawingView> connectedViews = GetConnectedViews(viewCapture);
                String connectedViewSummary = GetConnectedViewSummary(connectedViews);
                String dirtyClause = isDocumentDirty
                    ? " The drawing has unsaved changes, so it is advised to save before continuing with view deletion."
                    : String.Empty;
                String viewTypeLabel = GetViewTypeLabel(viewCapture);
                // Tag holds the full path of the referenced document, while Details shows only its
                // file name.
                actions.Add(new DrawingProposedAction
                {
                    Kind = DrawingProposedActionKind.DeleteView,
                    Summary = $"Remove obsolete {sheet.Name} / {viewTypeLabel} / {typeLabel} {displayName}",
                    Details =
                        $"The {viewTypeLabel.ToLowerInvariant()} '{displayName}' on sheet '{sheet.Name}' references '{Path.GetFileName(referencedDocument.FullFileName)}', which is no longer present in the current parts list. " +
                        $"The connected view set will remove {connectedViewSummary}.{dirtyClause}",
                    Apply = () => DeleteConnectedViewsAndEmptyGeneratedSheet(connectedViews),
                    Tag = referencedDocument.FullFileName
                });
            }
        }
    }

    /// <summary>Collects current profile parts from the drawing's parts list for obsolete view detection.</summary>
    private List<ProfilePartInfo> CollectProfilePartsFromDrawing(DrawingDocument drawingDocument)
    {
        // Returns an empty list when no sheet carries a parts list; the other three Collect
        // methods below follow the same rule.
        Sheet? partsListSheet = FindSheetWithPartsList(drawingDocument);
        return partsListSheet is null ? [] : CollectProfileParts(drawingDocument, partsListSheet);
    }

    /// <summary>Collects current sheet metal parts from the drawing's parts list for obsolete view detection.</summary>
    private List<SheetMetalPartInfo> CollectSheetMetalPartsFromDrawing(DrawingDocument drawingDocument)
    {
        Sheet? partsListSheet = FindSheetWithPartsList(drawingDocument);
        return partsListSheet is null ? [] : CollectSheetMetalParts(drawingDocument, partsListSheet);
    }

    /// <summary>Collects current other parts from the drawing's parts list for obsolete view detection.</summary>
    private List<OtherPartInfo> CollectOtherPartsFromDrawing(DrawingDocument drawingDocument)
    {
        Sheet? partsListSheet = FindSheetWithPartsList(drawingDocument);
        return partsListSheet is null ? [] : CollectOtherParts(drawingDocument, partsListSheet);
    }

    /// <summary>Collects current assembly parts from the drawing's parts list for obsolete view detection.</summary>
    private List<OtherAssemblyInfo> CollectAssemblyPartsFromDrawing(DrawingDocument drawingDocument)
    {
        Sheet? partsListSheet = FindSheetWithPartsList(drawingDocument);
        return partsListSheet is null ? [] : CollectAssemblyParts(drawingDocument, partsListSheet);
    }

    /// <summary>Returns the set of referenced document paths for the given parts.</summary>
    private static HashSet<String> GetLiveDocumentPaths(IEnumerable<ProfilePartInfo> parts)
        => parts.Select(part => part.PartDocument.FullFileName)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);

    /// <summary>Returns the set of referenced document paths for the given parts.</summary>
    private static HashSet<String> GetLiveDocumentPaths(IEnumerable<SheetMetalPartInfo> parts)
        => parts.Select(part => part.PartDocument.FullFileName)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);

    /// <summary>Returns the set of referenced document paths for the given parts.</summary>
    private static HashSet<String> GetLiveDocumentPaths(IEnumerable<OtherPartInfo> parts)
        => parts.Select(part => part.PartDocument.FullFileName)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);

    /// <summary>Returns the set of referenced assembly document paths for the given assemblies.</summary>
    private static HashSet<String> GetLiveDocumentPaths(IEnumerable<OtherAssemblyInfo> parts)
        => parts.Select(part => part.AssemblyDocument.FullFileName)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Returns whether the drawing document has unsaved changes.
    /// </summary>
    private static Boolean IsDocumentDirty(DrawingDocument drawingDocument)
    {
        // Used only to add save advice to delete proposals.
        ArgumentNullException.ThrowIfNull(drawingDocument);
        // If reading the dirty flag fails with a COM error, the drawing is treated as saved and no
        // save advice is added.
        try { return drawingDocument.Dirty; }
        catch (COMException) { return false; }
    }

    /// <summary>Returns the base view together with all projected child views linked to it, in the same sheet.</summary>
    private static List<DrawingView> GetConnectedViews(DrawingView baseView)
    {
        ArgumentNullException.ThrowIfNull(baseView);
        // The base view is always first, so a reverse loop over this list deletes the children
        // before their parent.
        var connectedViews = new List<DrawingView> { baseView };
        // Only views on the base view's own sheet are examined, so children placed on other sheets
        // are not included.
        foreach (DrawingView candidate in baseView.Parent.DrawingViews)
        {
            if (ReferenceEquals(candidate, baseView))
            {
                continue;
            }
            try
            {
                // Only direct children whose ParentView is the same object reference are
                // collected; views derived from those children are not. A view whose ParentView
                // cannot be read is skipped.
                if (ReferenceEquals(candidate.ParentView, baseView))
                {
                    connectedViews.Add(candidate);
                }
            }
            catch (COMException) { }
        }
        return connectedViews;
    }

    /// <summary>Returns a human-readable list of view names for the given connected view set.</summary>
    private static String GetConnectedViewSummary(IReadOnlyList<DrawingView> connectedViews)
    {
        ArgumentNullException.ThrowIfNull(connectedViews);
        // For example, a base view and one projected view give two entries separated by a comma,
        // each as the view type label followed by the quoted name.
        return String.Join(", ", connectedViews.Select(view => $"{GetViewTypeLabel(view)} '{GetViewDisplayName(view)}'"));
    }

    /// <summary>Deletes all views in the given list and then deletes their sheet once it is empty.</summary>
    private void DeleteConnectedViewsAndEmptyGeneratedSheet(IReadOnlyList<DrawingView> connectedViews)
    {
        ArgumentNullException.ThrowIfNull(connectedViews);
        // An empty list returns early, because the owner sheet is taken from the first element.
        if (connectedViews.Count == 0)
        {
            return;
        }

        // The sheet is captured before deleting, because a deleted view can no longer report its
        // parent.
        Sheet ownerSheet = connectedViews[0].Parent;

        // Delete in reverse order — projected views first, then the base view.
        for (int i = connectedViews.Count - 1; i >= 0; i--)
        {
            // A view that fails to delete is left in place. The loop continues with the remaining
            // views, and the sheet is then kept because it still holds a view.
            try { connectedViews[i].Delete(); }
            catch (COMException) { }
        }
        // The sheet is removed only when no views of any kind remain on it; a sheet that still
        // holds other views is kept.
        if (ownerSheet.DrawingViews.Count == 0)
        {
            ownerSheet.Delete(false);
        }
    }

    /// <summary>
    /// Returns true if the sheet contains at least one base view named with a position label,
    /// indicating the sheet still has meaningful drawing content after a view deletion operation.
    /// </summary>
    private static Boolean GeneratedSheetHasPartContentViews(Sheet sheet)
    {
        // Used by the empty-sheet warning to decide whether a generated sheet still holds part
        // content.
        ArgumentNullException.ThrowIfNull(sheet);
        foreach (DrawingView view in sheet.DrawingViews)
        {
            // Returns at the first match. A sheet holding only projected views, or only base views
            // without position-label names, counts as having no part content.
            if (IsBaseView(view) && LooksLikePositionLabel(GetViewDisplayName(view)))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// After the augment apply pass, warns about any generated sheet that no longer carries part
    /// content so the user can manually review and delete it if appropriate.
    /// </summary>
    private static void WarnAboutPotentiallyEmptySheets(DrawingDocument drawingDocument)
    {
        ArgumentNullException.ThrowIfNull(drawingDocument);

        // Collects names first so that all flagged sheets appear in a single warning rather than
        // one dialog per sheet.
        var flaggedSheetNames = new List<String>();
        foreach (Sheet sheet in drawingDocument.Sheets)
        {
            // Only sheets in the four generated groups are checked; any other sheet is never
            // flagged, even if it is empty.
            Boolean isGeneratedSheet = IsSheetInGroup(sheet, ProfilesSheetBaseName)
                || IsSheetInGroup(sheet, SheetMetalSheetBaseName)
                || IsSheetInGroup(sheet, "Other parts")
                || IsSheetInGroup(sheet, "Assemblies");
            if (!isGeneratedSheet || GeneratedSheetHasPartContentViews(sheet))
            {
                continue;
            }

            flaggedSheetNames.Add(sheet.Name);
        }

        // No dialog is shown when every generated sheet still holds a position-labelled base view.
        if (flaggedSheetNames.Count == 0)
        {
            return;
        }

        // The separator puts each name after the first on its own bullet line; the first bullet is
        // written in the message text itself.
        String list = String.Join("\n  • ", flaggedSheetNames);
        MessageBox.Show(
            $"The following sheets appear to have no drawing views after the update. Please review and delete them manually if they are no longer needed:\n\n  • {list}",
            "Review empty sheets",
            MessageBoxButtons.OK,
            MessageBoxIcon.Warning);
    }

    /// <summary>
    /// Adds AddSheet proposed actions for all missing view candidates when the feature is enabled.
    /// </summary>
    private static void AddMissingViewActions(
        List<DrawingProposedAction> actions,
        IReadOnlyList<DrawingMissingViewCandidate> candidates,
        Boolean shouldCreate)
    {
        // Turns each candidate into one action whose Apply is the candidate's CreateAction, so the
        // sheet is only created if the user keeps the action.
        ArgumentNullException.ThrowIfNull(actions);
        ArgumentNullException.ThrowIfNull(candidates);

        // With the feature turned off, candidates are dropped without any action or message.
        if (!shouldCreate)
        {
            return;
        }

        foreach (DrawingMissingViewCandidate candidate in candidates)
        {
            // Tag holds the document path, matching the Tag used by delete actions, so both kinds
            // carry the file they concern.
            actions.Add(new DrawingProposedAction
            {
                Kind = DrawingProposedActionKind.AddSheet,
                Summary = $"Create {candidate.TypeLabel} view {candidate.PositionLabel} ({candidate.PartNumber})",
                Details =
                    $"Create a new {candidate.TypeLabel.ToLowerInvariant()} view for {candidate.PositionLabel} ({candidate.PartNumber}) " +
                    $"on a new sheet in the '{candidate.GroupDisplayName}' group. Existing views remain untouched.",
                Apply = candidate.CreateAction,
                Tag = candidate.DocumentPath
            });
        }
    }

    /// <summary>
    /// True when a delete action already proposed for the type frees the label, so a new part
    /// carrying that label still gets its view.
    /// </summary>
    private static bool IsLabelProposedForDeletion(List<DrawingProposedAction> actions, string typeLabel, string label) =>
        actions.Any(action => action.Kind == DrawingProposedActionKind.DeleteView
            && action.Summary?.EndsWith($" / {typeLabel} {label}", StringComparison.OrdinalIgnoreCase) == true);

    private List<DrawingMissingViewCandidate> GetMissingProfileCandidates(
        DrawingDocument drawingDocument,
        MakeDrawingOptions options,
        AssemblyDocument assemblyDocument,
        List<DrawingProposedAction> actions)
    {
        // Without a parts-list sheet there is nothing to compare, so no profile views are
        // proposed.
        Sheet? partsListSheet = FindSheetWithPartsList(drawingDocument);
        if (partsListSheet == null)
        {
            return [];
        }

        // Labels of base views already on Profiles sheets; a part whose label is in this set is
        // not proposed again.
        var existingLabels = CollectExistingBaseViewNames(drawingDocument, ProfilesSheetBaseName);

        // Two filters apply in turn: ShouldCreateMissingCandidate receives the actions built so
        // far, which already include deletions, and then the label must be absent from existing
        // views or held by a view already proposed for deletion. Each surviving part gets its own
        // CreateAction that builds a profiles sheet for that part alone. The closure reads options
        // only when Apply runs. The part number is read twice per part, once for the filter and
        // once for the candidate.
        return CollectProfileParts(drawingDocument, partsListSheet)
            .Where(part => ShouldCreateMissingCandidate(drawingDocument, ProfilesSheetBaseName, part.Label, part.PartDocument.FullFileName, GetPartNumber(part.PartDocument.PropertySets), "profile", actions))
            .Where(part => !existingLabels.Contains(part.Label) || IsLabelProposedForDeletion(actions, "profile", part.Label))
            .Select(part => new DrawingMissingViewCandidate(
                GroupDisplayName: ProfilesSheetBaseName,
                GroupBaseName: ProfilesSheetBaseName,
                TypeLabel: "profile",
                PositionLabel: part.Label,
                PartNumber: GetPartNumber(part.PartDocument.PropertySets),
                DocumentPath: part.PartDocument.FullFileName,
                CreateAction: () => TryCreateProfilesSheet(
                    drawingDocument,
                    assemblyDocument,
                    new ProfilePlacementOptions(
                        options.IsoViewShaded,
                        options.ProfilesHiddenLinesRemoved,
                        options.BaseViewShaded,
                        OverridePrecision: options.ProfilesOverridePrecision,
                        PrecisionDigits: options.ProfilesPrecision,
                        ScaleMode: options.LayoutScaleMode,
                        BreakSymbolCount: options.ProfilesBreakSymbolCount,
                        BreakGapMm: options.ProfilesBreakGapMm,
                        BreakDisplayLevel: options.ProfilesBreakDisplayLevel,
                        BreakStructural: options.ProfilesBreakStructural,
                        MakeScaleBigger: options.MakeScaleBigger,
                        BreakThresholdRatio: 6,
                        BreakViewEnabled: options.ProfilesBreakView,
                        BreakIsoView: options.ProfilesBreakIsoView,
                        PlaceProfileIsoView: true,
                        AutoDimension: options.AutoDimension,
                        ModelDimensions: options.ModelDimensions,
                        ApplyIsoExtentDimensions: options.ApplyIsoExtentDimensions,
                        SheetSizeLabel: options.SheetSizeLabel,
                        OrientationLabel: options.OrientationLabel,
                        ViewLabelVisibility: options.ViewLabelVisibility,
                        SuppressPositionLabels: options.DrawingMode == DrawingMode.OneDrawingPerModelFile,
                        CreateSideView: true,
                        PlacePartsList: false),
                    new[] { part })))
            .ToList();
    }

    private List<DrawingMissingViewCandidate> GetMissingSheetMetalCandidates(
        DrawingDocument drawingDocument,
        MakeDrawingOptions options,
        AssemblyDocument assemblyDocument,
        List<DrawingProposedAction> actions)
    {
        // Without a parts-list sheet there is nothing to compare, so no sheet metal views are
        // proposed.
        Sheet? partsListSheet = FindSheetWithPartsList(drawingDocument);
        if (partsListSheet == null)
        {
            return [];
        }

        // Labels of base views already on sheet metal sheets; a part whose label is in this set is
        // skipped.
        var existingLabels = CollectExistingBaseViewNames(drawingDocument, SheetMetalSheetBaseName);

        // Uses the same two filters as the profile candidates. The CreateAction builds a sheet
        // metal sheet for the single part, with the front/side view, flat pattern and hidden-line
        // settings taken from the options.
        return CollectSheetMetalParts(drawingDocument, partsListSheet)
            .Where(part => ShouldCreateMissingCandidate(drawingDocument, SheetMetalSheetBaseName, part.Label, part.PartDocument.FullFileName, GetPartNumber(part.PartDocument.PropertySets), "sheet metal", actions))
            .Where(part => !existingLabels.Contains(part.Label) || IsLabelProposedForDeletion(actions, "sheet metal", part.Label))
            .Select(part => new DrawingMissingViewCandidate(
                GroupDisplayName: SheetMetalSheetBaseName,
                GroupBaseName: SheetMetalSheetBaseName,
                TypeLabel: "sheet metal",
                PositionLabel: part.Label,
                PartNumber: GetPartNumber(part.PartDocument.PropertySets),
                DocumentPath: part.PartDocument.FullFileName,
                CreateAction: () => TryCreateSheetMetalSheet(
                    drawingDocument,
                    assemblyDocument,
                    scaleMode: options.LayoutScaleMode,
                    showFrontSideView: options.ShowFrontSideView,
                    showFlatPatternView: options.ShowFlatPatternView,
                    hiddenLinesRemoved: options.SheetMetalHiddenLinesRemoved,
                    makeScaleBigger: options.MakeScaleBigger,
                    new[] { part })))
            .ToList();
    }

    private List<DrawingMissingViewCandidate> GetMissingOtherPartCandidates(
        DrawingDocument drawingDocument,
        MakeDrawingOptions options,
        AssemblyDocument assemblyDocument,
        List<DrawingProposedAction> actions)
    {
        // Without a parts-list sheet there is nothing to compare, so no views for other parts are
        // proposed.
        Sheet? partsListSheet = FindSheetWithPartsList(drawingDocument);
        if (partsListSheet == null)
        {
            return [];
        }

        // Labels of base views already on "Other parts" sheets; a part whose label is in this set
        // is skipped.
        var existingLabels = CollectExistingBaseViewNames(drawingDocument, "Other parts");

        // Uses the same two filters as the other groups. The CreateAction builds an other-parts
        // sheet for the single part, with its own scale, ISO view and extent-dimension options,
        // which are separate from the profile and sheet metal settings.
        return CollectOtherParts(drawingDocument, partsListSheet)
            .Where(part => ShouldCreateMissingCandidate(drawingDocument, "Other parts", part.Label, part.PartDocument.FullFileName, GetPartNumber(part.PartDocument.PropertySets), "part", actions))
            .Where(part => !existingLabels.Contains(part.Label) || IsLabelProposedForDeletion(actions, "part", part.Label))
            .Select(part => new DrawingMissingViewCandidate(
                GroupDisplayName: "Other parts",
                GroupBaseName: "Other parts",
                TypeLabel: "part",
                PositionLabel: part.Label,
                PartNumber: GetPartNumber(part.PartDocument.PropertySets),
                DocumentPath: part.PartDocument.FullFileName,
                CreateAction: () => TryCreateOtherPartsSheet(
                    drawingDocument,
                    assemblyDocument,
                    scaleMode: options.LayoutScaleMode,
                    showFrontSideView: options.OtherPartsShowFrontSideView,
                    hiddenLinesRemoved: options.OtherPartsHiddenLinesRemoved,
                    showIsoView: options.OtherPartsShowIsoView,
                    isoShaded: options.OtherPartsIsoShaded,
                    makeScaleBigger: options.MakeOtherPartScaleBigger,
                    applyIsoExtentDimensions: options.OtherPartsApplyIsoExtentDimensions,
                    new[] { part })))
            .ToList();
    }
}
