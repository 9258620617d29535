/*
 * Builds an Inventor drawing from a part or assembly document and returns it.
 * CreateDrawingForDocument creates the drawing from a template with SilentOperation on, and
 * applies any sheet size and orientation override. It then places front, side and ISO views on the
 * layout sheet at scale 1 so they can be measured, derives a fitted scale, snaps it to a preset
 * list and repositions the views. After that it adds labels, a parts list, dimensions and a flat
 * pattern, then delegates extra sheets (presentation, profiles, sheet metal, other parts, assembly
 * views) to the Try* helpers. The file also holds the scale parsing and snapping helpers and the
 * parts-list placement path, which checks the structured BOM before adding the table and then
 * shifts it onto its anchor. Every toggle of the host's SilentOperation flag saves the previous
 * value and restores it in a finally block.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DrawingModule.UI;
using Inventor;
using PropertyTools.Modules;
using Environment = System.Environment;

namespace DrawingModule;

public sealed partial class DrawingModule : IPropertyToolsModule, IDisposable
{
	/// <summary>
	/// Runs the whole build in a fixed order: layout sheet first, then the extra sheets, then sheet
	/// activation, then the size override on every sheet. sheetSizeLabel and orientationLabel may
	/// both be null, which leaves the template's size and orientation unchanged.
	/// </summary>
	private Inventor.DrawingDocument CreateDrawingForDocument(
        _Document sourceDocument,
        string templatePath,
        MakeDrawingOptions options,
        string presentationDocumentPath,
        Action<string>? progressCallback,
        string sheetSizeLabel = null,
        string orientationLabel = null)
    {
        // Forced on, so the CreateBaseView check further down always passes and a front view is
        // always requested whenever the layout block runs.
        options.CreateBaseView = true;

        bool isAssemblyDocument = sourceDocument.DocumentType == DocumentTypeEnum.kAssemblyDocumentObject;
        // The part kind is only looked up for part documents; assemblies are treated as Generic,
        // so every Profile or SheetMetal branch below needs a part document.
        PartDocumentKind sourcePartKind = isAssemblyDocument
            ? PartDocumentKind.Generic
            : GetPartDocumentKind(sourceDocument);
        bool isProfileOnlyDrawing = !isAssemblyDocument && sourcePartKind == PartDocumentKind.Profile;
        // When true, an assembly in one-drawing-per-model mode gets no profiles, sheet metal,
        // other parts or assembly views sheets; those calls below are all gated on this flag being
        // false.
        bool useSingleDocumentAllInOneDrawing = isAssemblyDocument
            && options.DrawingMode == DrawingMode.OneDrawingPerModelFile;

        progressCallback?.Invoke("Creating drawing document…");

        // Saves the host's current SilentOperation value so it can be restored even if
        // Documents.Add throws, leaving the application's dialog behaviour as it was before the
        // call.
        bool previousSilentOperation = m_host.InventorApp.SilentOperation;
        m_host.InventorApp.SilentOperation = true;

        DrawingDocument drawingDocument;
        try
        {
            drawingDocument = (DrawingDocument)m_host.InventorApp.Documents.Add(
                DocumentTypeEnum.kDrawingDocumentObject,
                templatePath,
                true);
        }
        finally
        {
            m_host.InventorApp.SilentOperation = previousSilentOperation;
        }

        Sheet defaultSheet = drawingDocument.ActiveSheet;
        // Null when no layout sheet is wanted, which skips the whole view-placement block; the
        // default sheet is still used later for the presentation sheet and for the final
        // activation.
        Sheet layoutSheet = options.CreateLayoutSheet ? defaultSheet : null;

        // Time-box override: apply the chosen size/orientation to the first
        // (active) sheet BEFORE any content is placed, so the layout dims and
        // bounds are computed against the correct geometry from the start.
        ApplySheetSizeOverride(defaultSheet, sheetSizeLabel, orientationLabel);

        // Profile parts get no views here; their views go on the profiles sheet, and the empty
        // default sheet is removed further down.
        if (layoutSheet != null && !isProfileOnlyDrawing)
        {
            // In one-drawing-per-model mode the template's sheet name is kept; otherwise the
            // configured name is made unique within the drawing.
            if (options.DrawingMode != DrawingMode.OneDrawingPerModelFile)
            {
                layoutSheet.Name = GetUniqueSheetName(drawingDocument, options.LayoutSheetName);
            }
            ActivateSheet(layoutSheet);

            DrawingViewStyleEnum frontViewStyle = options.BaseViewShaded
                ? DrawingViewStyleEnum.kShadedDrawingViewStyle
                : DrawingViewStyleEnum.kHiddenLineDrawingViewStyle;
            // Parts always get a shaded ISO view; only assemblies follow the IsoViewShaded option.
            DrawingViewStyleEnum isoViewStyle = isAssemblyDocument
                ? (options.IsoViewShaded
                    ? DrawingViewStyleEnum.kShadedDrawingViewStyle
                    : DrawingViewStyleEnum.kHiddenLineDrawingViewStyle)
                : DrawingViewStyleEnum.kShadedDrawingViewStyle;

            LayoutBounds layoutBounds = GetLayoutBounds(layoutSheet);

            double titleBlockWidth = GetTitleBlockWidth(layoutSheet);
            DrawingView frontView = null;
            DrawingView sideView = null;
            DrawingView isoView = null;

            if (options.CreateBaseView)
            {
                progressCallback?.Invoke("Placing front view…");
                // Placed at scale 1 at the top-left of the layout bounds only so its Width and
                // Height can be read as unscaled metrics; its scale and centre are reset once the
                // final scale is known.
                frontView = layoutSheet.DrawingViews.AddBaseView(
                    sourceDocument,
                    m_host.InventorApp.TransientGeometry.CreatePoint2d(layoutBounds.Left, layoutBounds.Top),
                    1,
                    ViewOrientationTypeEnum.kFrontViewOrientation,
                    frontViewStyle);
                frontView.Name = "Front";
            }

            if (options.CreateSideView && frontView != null)
            {
                progressCallback?.Invoke("Placing side view…");
                // Projected from the front view, first placed 5 units to its right. Later only its
                // centre is moved, with its width computed as sideMetrics.Width * scale, which
                // assumes it shares the front view's scale.
                sideView = layoutSheet.DrawingViews.AddProjectedView(
                    frontView,
                    m_host.InventorApp.TransientGeometry.CreatePoint2d(layoutBounds.Left + frontView.Width + ProbeViewSpacing, layoutBounds.Top),
                    DrawingViewStyleEnum.kFromBaseDrawingViewStyle);
                sideView.Name = "Side";
            }

            if (options.CreateIsoView)
            {
                progressCallback?.Invoke("Placing ISO view…");
                // Also placed at scale 1 so its size can be measured, then rescaled and recentred
                // with the front view.
                isoView = AddIsoView(
                    layoutSheet,
                    sourceDocument,
                    m_host.InventorApp.TransientGeometry.CreatePoint2d(layoutBounds.Left, layoutBounds.Bottom),
                    1,
                    isoViewStyle);
                isoView.Name = "ISO";
            }

            // Views that were not created count as 0 x 0, so they add no width to the fit
            // calculations.
            ViewMetrics frontMetrics = frontView == null ? new ViewMetrics(0, 0) : new ViewMetrics(frontView.Width, frontView.Height);
            ViewMetrics sideMetrics = sideView == null ? new ViewMetrics(0, 0) : new ViewMetrics(sideView.Width, sideView.Height);
            ViewMetrics isoMetrics = isoView == null ? new ViewMetrics(0, 0) : new ViewMetrics(isoView.Width, isoView.Height);

            // Margin and gap are both proportional to the shorter side of the layout bounds, so
            // they grow and shrink with the sheet size.
            double marginX = Math.Min(layoutBounds.Width, layoutBounds.Height) * LayoutMarginFactor;
            double horizontalGap = Math.Min(layoutBounds.Width, layoutBounds.Height) * LayoutSpacingFactor;
            double spacing = horizontalGap * 1.5d;
            double usableWidth = GetLayoutUsableHorizontalSpace(layoutSheet, layoutBounds, options.PlacePartsList);
            bool hasFrontView = frontView != null;
            bool hasSideView = sideView != null;
            bool hasIsoView = isoView != null;
            bool placeFlatPatternRightOfFront = !isAssemblyDocument
                && sourcePartKind == PartDocumentKind.SheetMetal
                && options.ShowFlatPatternView;
            // Combined unscaled width of the orthographic row, used to align the row with the
            // title block width.
            double orthographicCombinedWidth = hasSideView
                ? frontMetrics.Width + sideMetrics.Width
                : frontMetrics.Width;

            // Target row width is the usable width minus both margins, floored at 0 and capped at
            // the title block width when one exists. Example: usable 40, margin 1 and title block
            // 18 give min(18, 38) = 18.
            double targetCombinedWidth = titleBlockWidth > 0
                ? Math.Min(titleBlockWidth, Math.Max(usableWidth - (2.0 * marginX), 0.0))
                : Math.Max(usableWidth - (2.0 * marginX), 0.0);
            // Scale that would make the front and side row exactly as wide as the target. Example:
            // target 18 over widths 12 + 6 gives 1.0. It stays 0 without a front view or with zero
            // width.
            double borderAlignedScale = hasFrontView && orthographicCombinedWidth > 0.0
                ? targetCombinedWidth / orthographicCombinedWidth
                : 0.0;

            // With front and side, the two-view layout fit is used; with only a front view, the
            // single-view fit is used (told whether an ISO view shares the sheet); with no front
            // view, the ISO view alone is fitted.
            double bestFitScale = hasFrontView
                ? hasSideView
                    ? CalculateDrawingLayoutScale(usableWidth, layoutBounds, frontMetrics, sideMetrics, isoMetrics, spacing, marginX, true, hasIsoView)
                    : CalculateSingleViewScale(usableWidth, layoutBounds, frontMetrics, marginX, hasIsoView)
                : CalculateSingleViewScale(usableWidth, layoutBounds, isoMetrics, marginX, false);
            double effectiveLayoutFitScale = Math.Max(bestFitScale, borderAlignedScale);
            // After this clamp the value never exceeds bestFitScale, so the chosen views keep
            // fitting the bounds.
            effectiveLayoutFitScale = Math.Min(effectiveLayoutFitScale, bestFitScale);

            // Snaps the fitted scale to the NS-EN-ISO list or the drawing's preset scales,
            // depending on the scale mode; other modes keep the raw fitted value.
            double scale = SelectLayoutScale(drawingDocument, options.LayoutScaleMode, effectiveLayoutFitScale);
            // The formatted scale is used only in the layout log line below.
            string scaleNotation = FormatScaleNotation(options.LayoutScaleMode, scale, drawingDocument);
            double frontViewWidth = frontMetrics.Width * scale;
            double sideViewWidth = sideMetrics.Width * scale;
            double isoViewWidth = isoMetrics.Width * scale;
            // When ISO and front views share the sheet, the top row gets half the bound height
            // minus two margins; otherwise it gets the full height minus two margins.
            double isoViewHeight = hasIsoView && hasFrontView ? (layoutBounds.Height / 2.0) - (2.0 * marginX) : layoutBounds.Height - (2.0 * marginX);
            // Vertical centre of the front and side row. Example: top 28, height 26, margin 1 with
            // ISO present gives a row height of 13 - 2 = 11 and a centre of 28 - 1 - 5.5 = 21.5.
            double rowCenterY = layoutBounds.Top - marginX - (isoViewHeight / 2.0);

            double layoutGroupWidth = frontViewWidth + sideViewWidth;
            // With a side view, the pair is centred in the usable width but kept at least one
            // margin from the left edge. A lone front view is centred with no such floor.
            double leftX = hasSideView
                ? layoutBounds.Left + Math.Max((usableWidth - layoutGroupWidth) / 2.0, marginX)
                : layoutBounds.Left + ((usableWidth - frontViewWidth) / 2.0);
            // Gap between front and side views, scaled with the layout but never below 2 units; it
            // is 0 when there is no side view.
            double extraViewGap = hasSideView ? Math.Max(spacing * scale, MinimumViewGap) : 0.0;
            double rightX = leftX + frontViewWidth + extraViewGap;
            // With front and side views, the ISO view lines up under the front view, or sits at
            // the left margin when a flat pattern will take the space to the right. Otherwise the
            // ISO view is centred in the usable width.
            double bottomX = hasFrontView && hasSideView
                ? (placeFlatPatternRightOfFront
                    ? layoutBounds.Left + marginX
                    : leftX)
                : layoutBounds.Left + ((usableWidth - isoViewWidth) / 2.0);

            double isoRowTop = layoutBounds.Bottom + ((layoutBounds.Height / 2.0) - marginX);
            double isoRowBottom = layoutBounds.Bottom + marginX;
            // A front view without a side view puts the ISO centre at mid-height. With both, the
            // ISO view is centred in the lower half between one margin above the bottom and one
            // margin below mid-height. With no front view, it is centred at mid-height.
            double isoCenterY = hasIsoView && hasFrontView && !hasSideView
                ? layoutBounds.Bottom + (layoutBounds.Height / 2.0)
                : hasIsoView && hasFrontView
                    ? isoRowBottom + ((isoRowTop - isoRowBottom) / 2.0)
                    : layoutBounds.Bottom + (layoutBounds.Height / 2.0);

            m_host.Log($"Make drawing layout. bounds=({layoutBounds.Left:0.###}, {layoutBounds.Bottom:0.###})-({layoutBounds.Right:0.###}, {layoutBounds.Top:0.###}), margin={marginX:0.###}, spacing={horizontalGap:0.###}, scale={scaleNotation}, bestFitScale={bestFitScale:0.###}, borderAlignedScale={borderAlignedScale:0.###}, targetCombinedWidth={targetCombinedWidth:0.###}, scaleMode={options.LayoutScaleMode}. Front=({frontMetrics.Width:0.###} x {frontMetrics.Height:0.###}), Projected=({sideMetrics.Width:0.###} x {sideMetrics.Height:0.###}), Iso=({isoMetrics.Width:0.###} x {isoMetrics.Height:0.###}). BaseShaded={options.BaseViewShaded}, CreateBaseView={options.CreateBaseView}, CreateSideView={options.CreateSideView}, IsoShaded={options.IsoViewShaded}, CreateIsoView={options.CreateIsoView}, PlacePartsList={options.PlacePartsList}.", null);

            if (frontView != null)
            {
                // The scale is set before the centre, because the view's size changes with its
                // scale and the centre must be placed against the final size.
                frontView.Scale = scale;
                frontView.Center = m_host.InventorApp.TransientGeometry.CreatePoint2d(leftX + (frontViewWidth / 2.0), rowCenterY);
            }

            if (sideView != null)
            {
                // Only the side view's centre is set, on the same row centre as the front view,
                // starting at rightX.
                sideView.Center = m_host.InventorApp.TransientGeometry.CreatePoint2d(rightX + ((sideMetrics.Width * scale) / 2.0), rowCenterY);
            }

            if (isoView != null)
            {
                // The ISO view gets the same snapped scale as the orthographic views.
                isoView.Scale = scale;
                isoView.Center = m_host.InventorApp.TransientGeometry.CreatePoint2d(bottomX + (isoViewWidth / 2.0), isoCenterY);
            }

            // One option drives both the view label and the scale text of each placed view.
            bool showViewLabels = options.ViewLabelVisibility;
            if (frontView != null)
            {
                ApplyViewLabelVisibility(frontView, showViewLabels);
            }

            if (sideView != null)
            {
                ApplyViewLabelVisibility(sideView, showViewLabels);
            }

            if (isoView != null)
            {
                ApplyViewLabelVisibility(isoView, showViewLabels);
            }

            // Parts list needs at least one anchor view to bind to;
            // prefer the main orthographic view, fall back to ISO.
            DrawingView partsListAnchorView = frontView ?? isoView;
            // Failures are caught and logged inside TryPlacePartsListSafely, so a bad parts list
            // never stops the remaining sheets from being built.
            if (options.PlacePartsList && partsListAnchorView != null)
            {
                progressCallback?.Invoke("Placing parts list…");
                TryPlacePartsListSafely(layoutSheet, sourceDocument, partsListAnchorView, $"sheet '{layoutSheet.Name}'");
            }

            if (options.AutoDimension)
            {
                progressCallback?.Invoke("Applying dimensions…");
                // Null entries are filtered out, and the ISO view is only dimensioned when
                // ApplyIsoExtentDimensions is set.
                List<DrawingView> autoDimensionViews = new[] { frontView, sideView, options.ApplyIsoExtentDimensions ? isoView : null }
                    .Where(view => view != null)
                    .Cast<DrawingView>()
                    .ToList();
                ApplyExtentDimensions(
                    autoDimensionViews,
                    null,
                    options.ApplyIsoExtentDimensions,
                    true);
            }

            // Profile parts with both orthographic views get extent dimensions using the profiles
            // precision override. This happens only when auto-dimensioning is off, so the views
            // are not dimensioned twice.
            if (!isAssemblyDocument && sourcePartKind == PartDocumentKind.Profile && sideView != null && frontView != null)
            {
                int? profileOverridePrecision = options.ProfilesOverridePrecision
                    ? options.ProfilesPrecision
                    : null;

                if (!options.AutoDimension)
                {
                    ApplyExtentDimensions([frontView], profileOverridePrecision, true, true);
                    ApplyExtentDimensions([sideView], profileOverridePrecision, true, true);
                }
            }

            // Model dimensions go only onto the front and side views, never onto the ISO view.
            if (options.ModelDimensions)
            {
                progressCallback?.Invoke("Applying model dimensions…");
                ApplyModelDimensionsToViews(new[] { frontView, sideView }
                    .Where(view => view != null)
                    .Cast<DrawingView>()
                    .ToList());
            }

            if (placeFlatPatternRightOfFront)
            {
                progressCallback?.Invoke("Placing flat pattern view…");
                // Receives the final scale and the ISO view so the flat pattern matches the other
                // views and is placed relative to what is already on the sheet.
                TryPlaceFlatPatternOnLayoutSheet(
                    layoutSheet,
                    sourceDocument,
                    scale,
                    layoutBounds,
                    usableWidth,
                    marginX,
                    options.ViewLabelVisibility,
                    options.SheetMetalHiddenLinesRemoved,
                    isoView);
            }

        }

        // Only in multi-drawing modes with a presentation file path. The default sheet is handed
        // over only when no layout sheet claimed it; otherwise null is passed.
        if (options.CreatePresentationSheet
            && options.DrawingMode != DrawingMode.OneDrawingPerModelFile
            && !string.IsNullOrWhiteSpace(presentationDocumentPath))
        {
            progressCallback?.Invoke("Creating presentation sheet…");
            TryCreatePresentationSheet(
                drawingDocument,
                presentationDocumentPath,
                options,
                layoutSheet == null ? defaultSheet : null);
        }

        // && binds tighter than ||: a profile part always gets a profiles sheet, and an assembly
        // gets one only when individual profile views are requested and single-document mode is
        // off.
        if (sourcePartKind == PartDocumentKind.Profile
            && !isAssemblyDocument
            || options.MakeIndividualProfileViews
            && isAssemblyDocument
            && !useSingleDocumentAllInOneDrawing)
        {
            progressCallback?.Invoke("Creating profiles sheet…");
            // Compact profile views are preferred for profile parts, or whenever the ISO view is
            // shaded.
            bool preferCompactProfileViews = !isAssemblyDocument
                && sourcePartKind == PartDocumentKind.Profile
                || options.IsoViewShaded;
            // One-drawing-per-model mode uses a vertical arrangement and a wider break margin
            // factor (8 instead of 6). Passing a null callback means the profiles sheet reports no
            // progress of its own.
            TryCreateProfilesSheet(
                drawingDocument,
                sourceDocument,
                new ProfilePlacementOptions(
                    preferCompactProfileViews,
                    options.ProfilesHiddenLinesRemoved,
                    options.BaseViewShaded,
                    options.ProfilesOverridePrecision,
                    options.ProfilesPrecision,
                    options.LayoutScaleMode,
                    options.ProfilesBreakSymbolCount,
                    options.ProfilesBreakGapMm,
                    options.ProfilesBreakDisplayLevel,
                    options.ProfilesBreakStructural,
                    options.MakeScaleBigger,
                    BreakThresholdRatio: options.DrawingMode == DrawingMode.OneDrawingPerModelFile ? 8.0d : 6.0d,
                    BreakViewEnabled: options.ProfilesBreakView,
                    BreakIsoView: options.ProfilesBreakIsoView,
                    PlaceProfileIsoView: !isAssemblyDocument && sourcePartKind == PartDocumentKind.Profile
                        && options.CreateIsoView,
                    AutoDimension: options.AutoDimension,
                    ModelDimensions: options.ModelDimensions,
                    ApplyIsoExtentDimensions: options.ApplyIsoExtentDimensions,
                    SheetSizeLabel: sheetSizeLabel,
                    OrientationLabel: orientationLabel,
                    ViewLabelVisibility: options.ViewLabelVisibility,
                    SuppressPositionLabels: options.DrawingMode == DrawingMode.OneDrawingPerModelFile,
                    CreateSideView: options.CreateSideView,
                    PlacePartsList: options.PlacePartsList));
        }

        if (isProfileOnlyDrawing)
        {
            // A profile-only drawing shouldn't keep the empty default sheet
            // around; only remove the default layout sheet if it ended up
            // without views.
            try
            {
                // The default sheet is deleted only if it holds no views. Another sheet is
                // activated first so the sheet being deleted is not the active one. Any failure,
                // for example when no other sheet exists, is logged rather than thrown.
                if (defaultSheet.DrawingViews.Count == 0)
                {
                    foreach (Sheet sheet in drawingDocument.Sheets)
                    {
                        if (!ReferenceEquals(sheet, defaultSheet))
                        {
                            ActivateSheet(sheet);
                            break;
                        }
                    }
                    defaultSheet.Delete(false);
                }
            }
            catch (Exception ex)
            {
                m_host.Log("Could not remove the empty default sheet for the standalone profile drawing.", ex);
            }
        }

        // Sheet metal sheets are built only for assemblies outside single-document mode.
        if (options.PlaceSheetMetalViews
        && isAssemblyDocument
            && !useSingleDocumentAllInOneDrawing)
        {
            progressCallback?.Invoke("Creating sheet metal sheet…");
            TryCreateSheetMetalSheet(
                drawingDocument,
                sourceDocument,
                options.LayoutScaleMode,
                options.ShowFrontSideView,
                options.ShowFlatPatternView,
                options.SheetMetalHiddenLinesRemoved,
                options.MakeScaleBigger);
        }

        // Other parts and assembly views sheets are built for both parts and assemblies, only
        // outside single-document mode, each with its own option set.
        if (options.PlaceOtherPartViews
            && !useSingleDocumentAllInOneDrawing)
        {
            progressCallback?.Invoke("Creating other parts sheet…");
            TryCreateOtherPartsSheet(
                drawingDocument,
                sourceDocument,
                options.LayoutScaleMode,
                options.OtherPartsShowFrontSideView,
                options.OtherPartsHiddenLinesRemoved,
                options.OtherPartsShowIsoView,
                options.OtherPartsIsoShaded,
                options.MakeOtherPartScaleBigger,
                options.OtherPartsApplyIsoExtentDimensions);
        }

        if (options.PlaceAssemblyViews
            && !useSingleDocumentAllInOneDrawing)
        {
            progressCallback?.Invoke("Creating assembly views sheet…");
            TryCreateAssemblyViewsSheet(
                drawingDocument,
                sourceDocument,
                options.LayoutScaleMode,
                options.AssemblyShowFrontSideView,
                options.AssemblyHiddenLinesRemoved,
                options.AssemblyShowIsoView,
                options.AssemblyIsoShaded,
                options.MakeAssemblyScaleBigger,
                options.AssemblyApplyIsoExtentDimensions);
        }

        if (isProfileOnlyDrawing)
        {
            try
            {
                if (drawingDocument.Sheets.Count > 0)
                {
                    // Sheets is 1-based, so this activates the first remaining sheet, normally the
                    // profiles sheet once the default sheet is gone.
                    ActivateSheet(drawingDocument.Sheets[1]);
                }
            }
            catch (Exception ex)
            {
                m_host.Log("Could not activate the profiles sheet.", ex);
            }
        }
        else
        {
            // Falls back to the default sheet when no layout sheet was used, so a drawing always
            // opens on a sheet.
            ActivateSheet(layoutSheet ?? defaultSheet);
        }

        // Apply the chosen sheet size / orientation to every sheet of the
        // drawing, not just the template's initial sheet.
        if (sheetSizeLabel != null || orientationLabel != null)
        {
            // Reapplies the override to every sheet by 1-based index, including the first sheet
            // already set at the start, so sheets added by the helpers match it too.
            for (int i = 1; i <= drawingDocument.Sheets.Count; i++)
            {
                ApplySheetSizeOverride(drawingDocument.Sheets[i], sheetSizeLabel, orientationLabel);
            }
        }

        return drawingDocument;
    }

    /// <summary>
    /// A no-op when both labels are null. Each label is applied separately, so a label that does
    /// not map to an enum leaves that property at its template value. The before and after values
    /// are logged, and exceptions are logged instead of thrown.
    /// </summary>
    private void ApplySheetSizeOverride(Sheet sheet, string sheetSizeLabel, string orientationLabel)
    {
        if (sheetSizeLabel == null && orientationLabel == null)
        {
            return;
        }

        try
        {
            object beforeSize = sheet.Size;
            object beforeOrientation = sheet.Orientation;

            if (TryGetSheetSizeEnum(sheetSizeLabel, out DrawingSheetSizeEnum sizeEnum))
            {
                sheet.Size = sizeEnum;
            }

            if (TryGetOrientationValue(orientationLabel, out PageOrientationTypeEnum orientationEnum))
            {
                sheet.Orientation = orientationEnum;
            }

            object afterSize = sheet.Size;
            object afterOrientation = sheet.Orientation;
            m_host.Log($"Sheet override applied to '{sheet.Name}': size {sheetSizeLabel ?? "template"} (Size {beforeSize} → {afterSize}), orientation {orientationLabel ?? "template"} (Orientation {beforeOrientation} → {afterOrientation}).", null);
        }
        catch (Exception ex)
        {
            m_host.Log($"Could not apply sheet override to '{sheet.Name}': '{sheetSizeLabel ?? "template"}' / '{orientationLabel ?? "template"}'.", ex);
        }
    }

    /// <summary>
    /// Returns null for a drawing with no sheets; otherwise the first sheet, using 1-based
    /// indexing.
    /// </summary>
    private static Sheet GetFirstSheet(DrawingDocument drawingDocument)
    {
        ArgumentNullException.ThrowIfNull(drawingDocument);

        if (drawingDocument.Sheets.Count < 1)
        {
            return null;
        }

        return drawingDocument.Sheets[1];
    }

    /// <summary>
    /// Returns the first sheet whose name matches ignoring case, or null if none does. A null or
    /// blank name throws.
    /// </summary>
    private static Sheet TryGetSheetByName(DrawingDocument drawingDocument, string sheetName)
    {
        ArgumentNullException.ThrowIfNull(drawingDocument);
        ArgumentException.ThrowIfNullOrWhiteSpace(sheetName);

        foreach (Sheet sheet in drawingDocument.Sheets)
        {
            if (string.Equals(sheet.Name, sheetName, StringComparison.OrdinalIgnoreCase))
            {
                return sheet;
            }
        }

        return null;
    }

    private static void ActivateSheet(Sheet sheet)
    {
        ArgumentNullException.ThrowIfNull(sheet);
        sheet.Activate();
    }

    /// <summary>
    /// Label and scale text are always shown or hidden together.
    /// </summary>
    private void ApplyViewLabelVisibility(DrawingView drawingView, bool showLabels)
    {
        ArgumentNullException.ThrowIfNull(drawingView);

        drawingView.ShowLabel = showLabels;
        drawingView.ShowScale = showLabels;
    }

    /// <summary>
    /// Scales of 1 or more are written as "N:1" and smaller scales as "1:N" with up to three
    /// decimals. Example: 2 gives "2:1", 0.25 gives "1:4" and 0.3 gives "1:3.333". Zero or negative
    /// scales leave ScaleString unchanged.
    /// </summary>
    private static void ApplyScaleString(DrawingView drawingView, double scale)
    {
        ArgumentNullException.ThrowIfNull(drawingView);

        if (scale <= 0)
        {
            return;
        }

        // Use the "NUM:DEN" form rather than a decimal ratio.
        if (scale >= 1)
        {
            drawingView.ScaleString = scale.ToString("0.###", CultureInfo.InvariantCulture) + ":1";
            return;
        }

        double denominator = 1.0d / scale;
        drawingView.ScaleString = "1:" + denominator.ToString("0.###", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// allowStepUp is passed through to SelectNearestScale, where it lets a preset up to 1.5 times
    /// the fitted scale be chosen.
    /// </summary>
    private double SelectLayoutScale(
        DrawingDocument drawingDocument,
        DrawingScaleModeOption scaleMode,
        double bestFitScale,
        bool allowStepUp = true)
    {
        ArgumentNullException.ThrowIfNull(drawingDocument);

        double selectedScale = scaleMode switch
        {
            DrawingScaleModeOption.NsEnIso => SelectNearestScale(bestFitScale, GetNsEnIsoScales(), allowStepUp),
            DrawingScaleModeOption.DefinedInDrawing => SelectNearestScale(
                bestFitScale,
                GetDrawingPresetScales(drawingDocument),
                allowStepUp),
            _ => bestFitScale
        };

        return selectedScale;
    }

    /// <summary>
    /// Ordered from largest to smallest, bounded by MaximumScale and MinimumScale. Used directly in
    /// NS-EN-ISO mode and as the fallback when a drawing's preset scales cannot be parsed.
    /// </summary>
    private static IReadOnlyList<double> GetNsEnIsoScales()
    {
        return new[]
        {
            MaximumScale,
            500,
            200,
            100,
            50,
            20,
            10,
            5,
            2,
            1,
            0.5,
            0.2,
            0.1,
            0.05,
            0.02,
            0.01,
            0.005,
            0.002,
            MinimumScale
        };
    }

    /// <summary>
    /// Reads the active drawing standard's preset scales; if none parse, the NS-EN-ISO list is used
    /// so snapping always has candidates.
    /// </summary>
    private static IReadOnlyList<double> GetDrawingPresetScales(DrawingDocument drawingDocument)
    {
        ArgumentNullException.ThrowIfNull(drawingDocument);

        DrawingStandardStyle standardStyle = drawingDocument.StylesManager.ActiveStandardStyle;
        List<double> parsedScales = ParseScaleValues(standardStyle.PresetScales);
        return parsedScales.Count > 0 ? parsedScales : GetNsEnIsoScales();
    }

    /// <summary>
    /// The preset value may be an array or a single object; each element is parsed as text. The
    /// result is sorted largest first and is empty for null input.
    /// </summary>
    private static List<double> ParseScaleValues(object presetScales)
    {
        List<double> scales = new List<double>();
        if (presetScales == null)
        {
            return scales;
        }

        if (presetScales is Array presetScaleArray)
        {
            foreach (object presetScale in presetScaleArray)
            {
                AddParsedScale(scales, Convert.ToString(presetScale, CultureInfo.InvariantCulture));
            }

            scales.Sort(static (left, right) => right.CompareTo(left));
            return scales;
        }

        AddParsedScale(scales, Convert.ToString(presetScales, CultureInfo.InvariantCulture));
        scales.Sort(static (left, right) => right.CompareTo(left));
        return scales;
    }

    /// <summary>
    /// Entries that do not parse are skipped, and a value already in the list is not added again,
    /// so the list holds each scale once in first-seen order.
    /// </summary>
    private static void AddParsedScale(List<double> scales, string presetScales)
    {
        ArgumentNullException.ThrowIfNull(scales);

        if (string.IsNullOrWhiteSpace(presetScales))
        {
            return;
        }

        string[] entries = presetScales
            .Replace("\r", string.Empty)
            .Split(new[] { ",", ";", Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

        foreach (string entry in entries)
        {
            if (!TryParseScaleToken(entry, out double scale))
            {
                continue;
            }

            if (scales.Contains(scale))
            {
                continue;
            }

            scales.Add(scale);
        }
    }

    /// <summary>
    /// Spaces are removed and the token must split into exactly two positive numbers around a
    /// colon. Example: "1 : 50" gives 0.02 and "2:1" gives 2. Anything else returns false with a
    /// scale of 0.
    /// </summary>
    private static bool TryParseScaleToken(string token, out double scale)
    {
        if (string.IsNullOrWhiteSpace(token))
        {
            scale = 0;
            return false;
        }

        string[] parts = token.Trim().Replace(" ", string.Empty).Split(':', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length != 2)
        {
            scale = 0;
            return false;
        }

        if (!double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double numerator)
            || !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double denominator)
            || numerator <= 0
            || denominator <= 0)
        {
            scale = 0;
            return false;
        }

        scale = numerator / denominator;
        return true;
    }

    /// <summary>
    /// Prefers the smallest preset at or above the fitted scale, up to 1.5 times it when stepping
    /// up is allowed. Otherwise it takes the largest preset at or below it, and with no presets it
    /// returns the fitted scale unchanged. Example with NS-EN-ISO: fit 0.4 picks 0.5 (within 0.6),
    /// while fit 0.3 finds nothing in 0.3 to 0.45 and falls to 0.2.
    /// </summary>
    private static double SelectNearestScale(
        double bestFitScale,
        IReadOnlyList<double> allowedScales,
        bool allowStepUp = true)
    {
        if (allowedScales == null || allowedScales.Count == 0)
        {
            return bestFitScale;
        }

        // Non-positive values and duplicates are dropped before searching; if nothing remains, the
        // fitted scale is returned unchanged.
        List<double> sortedScales = allowedScales
            .Where(scale => scale > 0)
            .Distinct()
            .OrderByDescending(scale => scale)
            .ToList();
        if (sortedScales.Count == 0)
        {
            return bestFitScale;
        }

        // With allowStepUp false the upper bound equals the fitted scale, so only an exact preset
        // match counts as an upward choice.
        double maximumAllowedScale = allowStepUp ? bestFitScale * 1.5 : bestFitScale;
        double? bestUpScale = null;
        double bestUpDelta = double.PositiveInfinity;
        double? bestDownScale = null;
        double bestDownDelta = double.PositiveInfinity;

        foreach (double preset in sortedScales)
        {
            if (preset >= bestFitScale && preset <= maximumAllowedScale)
            {
                double upDelta = preset - bestFitScale;
                if (upDelta < bestUpDelta)
                {
                    bestUpDelta = upDelta;
                    bestUpScale = preset;
                }
            }

            if (preset <= bestFitScale)
            {
                double downDelta = bestFitScale - preset;
                if (downDelta < bestDownDelta)
                {
                    bestDownDelta = downDelta;
                    bestDownScale = preset;
                }
            }
        }

        return bestUpScale ?? bestDownScale ?? bestFitScale;
    }

    /// <summary>
    /// Only part, assembly and presentation documents get a parts list. The table is created at an
    /// initial anchor and then moved so its anchor point lands on the target from
    /// GetPartsListAnchorPoint.
    /// </summary>
    private void TryPlacePartsList(Sheet sheet, _Document modelDocument, DrawingView parentView)
    {
        ArgumentNullException.ThrowIfNull(sheet);
        ArgumentNullException.ThrowIfNull(modelDocument);
        ArgumentNullException.ThrowIfNull(parentView);

        switch (modelDocument.DocumentType)
        {
            case DocumentTypeEnum.kAssemblyDocumentObject:
            case DocumentTypeEnum.kPartDocumentObject:
            case DocumentTypeEnum.kPresentationDocumentObject:
                break;
            default:
                m_host.Log("Parts list placement skipped because the active model is not a part, assembly, or presentation document.", null);
                return;
        }

        // Initial anchor: title block border top-right, falling back to a point
        // just inside the border top-right if no title block is present.
        Point2d initialAnchor;
        // The top-right corner of the title block's range box is used as the first guess; without
        // a title block, a point just inside the border's top-right corner is used.
        if (sheet.TitleBlock?.RangeBox != null)
        {
            initialAnchor = sheet.TitleBlock.RangeBox.MaxPoint;
        }
        else
        {
            initialAnchor = GetFallbackBorderTopRight(sheet);
        }

        m_host.Log($"Parts list initial anchor=({initialAnchor.X:0.###}, {initialAnchor.Y:0.###}), sheet=({sheet.Width:0.###} x {sheet.Height:0.###}), hasTitleBlock={sheet.TitleBlock?.RangeBox != null}.", null);

        // Silent operation covers only the drawing and sheet updates; each update failure is
        // logged and placement continues.
        bool previousSilentOperation = m_host.InventorApp.SilentOperation;
        PartsList createdPartsList;
        try
        {
            m_host.InventorApp.SilentOperation = true;

            try
            {
                // Force a document update before placing the table so pending
                // changes are flushed.
                ((Inventor.DrawingDocument)sheet.Parent).Update2(true);
            }
            catch (Exception ex)
            {
                m_host.Log("Parts list: drawing Update2 failed.", ex);
            }
            try
            {
                sheet.Update();
            }
            catch (Exception ex)
            {
                m_host.Log("Parts list: sheet Update failed.", ex);
            }

            // Restore the previous silent-operation state before placing the table.
            m_host.InventorApp.SilentOperation = previousSilentOperation;
            // Makes sure an assembly's structured BOM is enabled and up to date before the table
            // is created, since the parts list is built from it.
            EnsureStructuredBomReady(modelDocument);
            // Document change events are suppressed while the table is added.
            using (m_host.SuppressDocumentChangeEvents())
            {
                createdPartsList = AddStructuredPartsList(sheet, modelDocument, parentView, initialAnchor);
            }
        }
        finally
        {
            // Restores the saved value again in case an exception skipped the restore before the
            // BOM step.
            m_host.InventorApp.SilentOperation = previousSilentOperation;
        }

        // The table is moved by the difference between the target and current anchor points.
        // Example: position (30,10), current anchor (32,12) and target (40,15) give a new position
        // of (38,13).
        Point2d targetAnchorPoint = GetPartsListAnchorPoint(sheet, createdPartsList);
        Point2d currentAnchorPoint = GetCurrentPartsListAnchorPoint(createdPartsList);
        Point2d anchorCorrectedPosition = m_host.InventorApp.TransientGeometry.CreatePoint2d(
            createdPartsList.Position.X + (targetAnchorPoint.X - currentAnchorPoint.X),
            createdPartsList.Position.Y + (targetAnchorPoint.Y - currentAnchorPoint.Y));

        createdPartsList.Position = anchorCorrectedPosition;

        m_host.Log($"Parts list placed and anchored at ({targetAnchorPoint.X:0.###}, {targetAnchorPoint.Y:0.###}) with table direction {createdPartsList.TableDirection}.", null);
    }

    /// <summary>
    /// Wraps TryPlacePartsList so any exception is logged with the given context, such as the sheet
    /// name, instead of aborting the drawing build.
    /// </summary>
    private void TryPlacePartsListSafely(Sheet sheet, _Document modelDocument, DrawingView parentView, string context)
    {
        ArgumentNullException.ThrowIfNull(sheet);
        ArgumentNullException.ThrowIfNull(modelDocument);
        ArgumentException.ThrowIfNullOrWhiteSpace(context);
        ArgumentNullException.ThrowIfNull(parentView);

        try
        {
            TryPlacePartsList(sheet, modelDocument, parentView);
        }
        catch (Exception ex)
        {
            m_host.Log($"Parts list placement failed for {context}.", ex);
        }
    }

    /// <summary>
    /// Does nothing for non-assembly documents. It enables the structured BOM view, finds that view
    /// among the BOM views, updates the assembly silently if the BOM needs it, and logs the BOM
    /// state. Any failure is logged and not rethrown.
    /// </summary>
    private void EnsureStructuredBomReady(_Document modelDocument)
    {
        if (modelDocument is not AssemblyDocument assemblyDocument)
        {
            return;
        }

        try
        {
            Inventor.BOM bom = assemblyDocument.ComponentDefinition.BOM;
            if (!bom.StructuredViewEnabled)
            {
                bom.StructuredViewEnabled = true;
            }

            Inventor.BOMViews bomViews = bom.BOMViews;
            Inventor.BOMView structuredView = null;
            for (int i = 1; i <= bomViews.Count; i++)
            {
                Inventor.BOMView candidate = bomViews[i];
                if (candidate.ViewType == Inventor.BOMViewTypeEnum.kStructuredBOMViewType)
                {
                    structuredView = candidate;
                    break;
                }
            }

            // The assembly update runs with SilentOperation on and restores the previous value in
            // finally, even if the update throws.
            if (bom.RequiresUpdate)
            {
                bool previousSilentOperation = m_host.InventorApp.SilentOperation;
                m_host.InventorApp.SilentOperation = true;
                try
                {
                    assemblyDocument.Update();
                }
                finally
                {
                    m_host.InventorApp.SilentOperation = previousSilentOperation;
                }
            }

            int structuredRowCount = 0;
            try
            {
                // The row count is only used for logging, so a failure while reading it is ignored
                // and the count stays 0.
                structuredRowCount = structuredView?.BOMRows?.Count ?? 0;
            }
            catch
            {
                // ignored
            }

            m_host.Log(
                $"Parts list: structured BOM ready; enabled={bom.StructuredViewEnabled}; " +
                $"requiresUpdate={bom.RequiresUpdate}; firstLevelOnly={bom.StructuredViewFirstLevelOnly}; " +
                $"views={bomViews.Count}; structuredRows={structuredRowCount}.", null);
        }
        catch (Exception ex)
        {
            m_host.Log("Parts list: failed to enable structured BOM view.", ex);
        }
    }
}
