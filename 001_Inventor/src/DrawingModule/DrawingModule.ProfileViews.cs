/*
 * Places profile parts from a drawing's parts list onto a sheet as a front view, an optional
 * projected side view and an optional shaded ISO view inside one grid cell, and looks up part data
 * and position numbers through the parts list's BOM rows. TryPlaceSingleProfileViewPair creates
 * the views at scale 1 to measure them, derives a scale from the title block width, the cell and
 * the break settings, and checks the pair against the cell. It then centers the views, adds labels
 * and dimensions, and calls ApplySideViewBreak. The lookup helpers follow parts list rows to their
 * referenced BOM rows and component definitions, match documents by full file name, and read the
 * position from an ITEM, POS or POSITION column. Inventor collections are walked with 1-based
 * indices, and COM failures during lookups yield null, empty or "?" instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Inventor;
using PropertyTools.Modules;
using Path = System.IO.Path;

namespace DrawingModule;

/// <summary>
/// Drawing module for creating Inventor drawing views and placing them on drawing sheets.
/// </summary>
public sealed partial class DrawingModule : IPropertyToolsModule, IDisposable
{
    /// <summary>
    /// Adds a front (and optional projected side) view pair for a profile part at the given cell.
    /// </summary>
    /// <param name="allowCellFallback">
    /// When true and the best-fit scale overflows the cell, recompute the scale so the pair fits
    /// the cell (used for single-column layouts where there is nothing else to fall back to).
    /// When false (multi-column layouts), reject the part so the caller can pick a taller column.
    /// </param>
    private bool TryPlaceSingleProfileViewPair(
        DrawingDocument drawingDocument,
        Sheet profilesSheet,
        ProfilePartInfo profilePart,
        ProfileGridCell cell,
        ProfilePlacementOptions placementOptions,
        DrawingViewStyleEnum profileBaseViewStyle,
        int? precisionOverride,
        bool allowCellFallback = false)
    {
        ArgumentNullException.ThrowIfNull(drawingDocument);
        ArgumentNullException.ThrowIfNull(profilesSheet);

        // An empty or inverted cell is rejected before any view is created, so nothing has to be
        // deleted from the sheet.
        if (cell.Width <= 0 || cell.Height <= 0)
            return false;

        // The base view is created at scale 1.0 so that its Width and Height give unscaled
        // extents, and every scale below is a ratio against them. The top-left cell corner is only
        // a temporary position; the center is set again after the scale is known.
        var frontView = profilesSheet.DrawingViews.AddBaseView(
            profilePart.PartDocument,
            m_host.InventorApp.TransientGeometry.CreatePoint2d(cell.Left, cell.Top),
            1.0,
            ViewOrientationTypeEnum.kFrontViewOrientation,
            profileBaseViewStyle,
            string.Empty);

        // With position labels suppressed the view gets a fixed generic name; otherwise it takes
        // the part label, which the log messages also use.
        frontView.Name = placementOptions.SuppressPositionLabels ? "Front" : profilePart.Label;

        // No side view: front only — use the whole cell width/height with no gap.
        if (!placementOptions.CreateSideView)
        {
            // The target width keeps a 6-unit margin but never drops below half the cell. For a
            // 40-wide cell it is max(34, 20) = 34; for a 10-wide cell, 4 is below 5, so 5 is used.
            double frontTargetWidth = Math.Max(cell.Width - 6d, cell.Width * 0.5d);
            // A zero-sized view keeps scale 1 on that axis instead of dividing by zero. Example: a
            // view 68 wide and 10 high in a 40 × 20 cell gives widthScale 34/68 = 0.5 and
            // heightScale 2, so the smaller value 0.5 wins before clamping.
            double widthScale = frontView.Width > 0 ? Math.Max(frontTargetWidth, 0d) / frontView.Width : 1.0;
            double heightScale = frontView.Height > 0 ? cell.Height / frontView.Height : 1.0;
            double frontOnlyScale = Math.Clamp(Math.Min(widthScale, heightScale), MinimumScale, MaximumScale);
            frontView.Scale = frontOnlyScale;
            // Vertical placement: anchor the profile a third of the cell height from the top, unless
            // that would push its top out of the cell; then top-align it within the cell.
            double frontCellHeight = Math.Max(cell.Top - cell.Bottom, 1d);
            double frontTargetY = cell.Top - frontCellHeight / 3.0;
            // frontView.Height is read after the scale is set, so this is the half height at the
            // new scale. The code treats Top − Bottom as the height, so larger Y is higher.
            // Example: Top 100, height 20, scaled view height 5 gives target 93.33 and fit 97.5,
            // and the lower of the two, 93.33, is used. A view taller than two thirds of the cell
            // gets the lower fit value, which puts its top on the cell top.
            double frontFitY = cell.Top - frontView.Height / 2.0;
            frontView.Center = m_host.InventorApp.TransientGeometry.CreatePoint2d(
                cell.CenterX,
                Math.Min(frontTargetY, frontFitY));
            ApplyViewLabelVisibility(frontView, placementOptions.ViewLabelVisibility);
            m_host.Log($"Profile '{profilePart.Label}': front-only layout (side view off), scale={frontOnlyScale:F4}.");
            return true;
        }

        // The side view is projected from the front view, and its starting point to the right of
        // the front view is only temporary; its final center is computed from the chosen scale
        // further down.
        var profileSideView = profilesSheet.DrawingViews.AddProjectedView(
            frontView,
            m_host.InventorApp.TransientGeometry.CreatePoint2d(cell.Left + frontView.Width + ProbeViewSpacing, cell.Top),
            DrawingViewStyleEnum.kFromBaseDrawingViewStyle);

        profileSideView.Name = placementOptions.SuppressPositionLabels ? "Side" : profilePart.Label;

        // Both views are still at scale 1 here, so the metrics hold unscaled sizes.
        var metrics = new ProfileViewPairMetrics(
            frontView.Width,
            frontView.Height,
            profileSideView.Width,
            profileSideView.Height);
        // When the title block width is known, the target pair width is that width minus 6, capped
        // by the usable cell width. Example: title block 60 and cell 100 give available 94 and a
        // target of min(54, 94) = 54. A sheet without a title block returns 0, and then the usable
        // cell width stands in for it.
        double titleBlockWidth = GetTitleBlockWidth(profilesSheet);
        double availableCellWidth = Math.Max(cell.Width - 6.0, cell.Width * 0.5);
        double titleBlockTargetWidth = Math.Min(
            (titleBlockWidth > 0 ? titleBlockWidth : availableCellWidth) - 6.0,
            availableCellWidth);
        double effectiveSideBoxWidth = metrics.SideWidth;
        // The side view is broken only when breaking is enabled, the front view has a height, and
        // the side view is wider than the threshold ratio times the front height. Example: ratio 3
        // and front height 10 break any side view wider than 30.
        bool shouldBreakSideView = placementOptions.BreakViewEnabled &&
                                   metrics.FrontHeight > 0.0 &&
                                   metrics.SideWidth > placementOptions.BreakThresholdRatio * metrics.FrontHeight;
        if (shouldBreakSideView)
        {
            // A broken side view is sized as a box of 4.5 × the front height. The target width is
            // capped at 75% of the cell width, and fit-to-cell scaling applies if that still overflows.
            effectiveSideBoxWidth = 4.5d * metrics.FrontHeight;
            double cappedBreakWidth = cell.Width * 0.75d;
            titleBlockTargetWidth = Math.Max(
                titleBlockTargetWidth,
                Math.Min(cappedBreakWidth, cell.Width - 6d));
            titleBlockTargetWidth = Math.Max(titleBlockTargetWidth, cell.Width * 0.5d);
        }

        // For a broken view the box width replaces the real side width, so a very long profile
        // does not shrink the scale. Example: front width 10 plus box 45 with target 75 gives
        // bestFitScale 75/55 ≈ 1.36.
        double preferredPairWidth = metrics.FrontWidth + effectiveSideBoxWidth;
        double bestFitScale = 1.0;
        if (preferredPairWidth > 0)
        {
            bestFitScale = Math.Max(titleBlockTargetWidth, 0d) / preferredPairWidth;
        }
        // SelectLayoutScale turns the best-fit value into the scale for the configured mode, and
        // the result is clamped to MinimumScale..MaximumScale. The clamped value can therefore
        // still be too large for the cell, which the overflow check below tests.
        double layoutScale = Math.Clamp(
            SelectLayoutScale(drawingDocument, placementOptions.ScaleMode, bestFitScale, false),
            MinimumScale,
            MaximumScale);

        // The gap between front and side is half the scaled front height, with a floor of 0.3.
        // Example: height 10 at scale 1.36 gives 6.8.
        double initialGap = Math.Max(metrics.FrontHeight * layoutScale * 0.5d, 0.3d);
        double initialFrontScaledWidth = metrics.FrontWidth * layoutScale;
        double initialSideScaledWidth = metrics.SideWidth * layoutScale;
        double initialSideScaledEffectiveWidth = effectiveSideBoxWidth * layoutScale;
        // The width check uses the effective side box, which is the break box when breaking, plus
        // the gap. The height check uses the taller of the two views.
        double initialPairWidth = initialFrontScaledWidth + initialGap + initialSideScaledEffectiveWidth;
        double initialPairHeight = metrics.MaxHeight * layoutScale;
        m_host.Log(
            $"Profile '{profilePart.Label}': titleBlockTarget={titleBlockTargetWidth:F1} " +
            $"willBreak={shouldBreakSideView} bestFitScale={bestFitScale:F4} " +
            $"selectedScale={layoutScale:F4} requiredWidth={initialPairWidth:F1} cellWidth={cell.Width:F1} " +
            $"maxHeight={initialPairHeight:F1} cellHeight={cell.Height:F1} " +
            $"allowCellFallback={allowCellFallback}");

        // Width OR height overflow → scale doesn't fit in the cell.
        // Either reject (multi-column layout; let the caller pick a taller column)
        // or fall back to a fit-to-cell scale (single-column layout, nothing else to try).
        if (initialPairWidth > cell.Width || initialPairHeight > cell.Height)
        {
            // In a multi-column layout both views are deleted so the sheet is left as it was, and
            // false tells the caller to try another column.
            if (!allowCellFallback)
            {
                m_host.Log($"Profile '{profilePart.Label}': scale doesn't fit cell — rejecting (columns>1).");
                frontView.Delete();
                profileSideView.Delete();
                return false;
            }

            double altWidth = metrics.FrontWidth + effectiveSideBoxWidth;
            // The width fit leaves room for the gap, both its scaled half front height and its
            // 0.3 floor, and the height fit uses the taller view. Whichever of the two is smaller
            // is clamped to the scale limits.
            double fitWidthScale = altWidth > 0
                ? Math.Min(
                    Math.Max(cell.Width - 0.3d, 0d) / altWidth,
                    Math.Max(cell.Width, 0d) / (altWidth + metrics.FrontHeight * 0.5d))
                : layoutScale;
            double fitHeightScale = metrics.MaxHeight > 0 ? cell.Height / metrics.MaxHeight : layoutScale;
            layoutScale = Math.Clamp(Math.Min(fitWidthScale, fitHeightScale), MinimumScale, MaximumScale);

            // All derived sizes are recomputed with the fallback scale so that the check below and
            // the placement work with the same numbers.
            initialGap = Math.Max(metrics.FrontHeight * layoutScale * 0.5d, 0.3d);
            initialFrontScaledWidth = metrics.FrontWidth * layoutScale;
            initialSideScaledWidth = metrics.SideWidth * layoutScale;
            initialSideScaledEffectiveWidth = effectiveSideBoxWidth * layoutScale;
            initialPairWidth = initialFrontScaledWidth + initialGap + initialSideScaledEffectiveWidth;
            initialPairHeight = metrics.MaxHeight * layoutScale;
            m_host.Log(
                $"Profile '{profilePart.Label}': cell-fit fallback scale={layoutScale:F4} " +
                $"gap={initialGap:F2} requiredWidth={initialPairWidth:F1} maxHeight={initialPairHeight:F1}");
        }

        // This re-tests the full pair, gap included, at the final scale. When no fallback ran it
        // can only pass, because the first check already found the pair fits. After a fallback it
        // catches pairs where the gap or the MinimumScale clamp still overflows the cell. A fitted
        // scale may overshoot the cell by a rounding error, which the check allows.
        const double fitTolerance = 1e-9;
        if (initialPairWidth > cell.Width + fitTolerance || initialPairHeight > cell.Height + fitTolerance)
        {
            m_host.Log($"Profile '{profilePart.Label}': cell-fit fallback still overflows (degenerate cell) — skipping.");
            frontView.Delete();
            profileSideView.Delete();
            return false;
        }

        // For a broken side view, a scale of about twice the fitted one is tried through
        // SelectLayoutScale with its last argument true. It is kept only when the pair at that
        // scale, gap included, still fits the cell in both directions.
        if (shouldBreakSideView && placementOptions.MakeScaleBigger)
        {
            double biggerScale = Math.Clamp(
                SelectLayoutScale(drawingDocument, placementOptions.ScaleMode, layoutScale * 2.0, true),
                MinimumScale,
                MaximumScale);
            double biggerGap = Math.Max(metrics.FrontHeight * biggerScale * 0.5d, 0.3d);
            double biggerFrontWidth = metrics.FrontWidth * biggerScale;
            double biggerSideWidth = effectiveSideBoxWidth * biggerScale;
            double biggerPairWidth = biggerFrontWidth + biggerGap + biggerSideWidth;
            double biggerPairHeight = metrics.MaxHeight * biggerScale;
            if (biggerPairWidth <= cell.Width && biggerPairHeight <= cell.Height)
            {
                layoutScale = biggerScale;
                initialGap = biggerGap;
                initialFrontScaledWidth = biggerFrontWidth;
                // The unbroken side width is rescaled from the metrics, because the bigger value
                // computed above is the break box width.
                initialSideScaledWidth = metrics.SideWidth * layoutScale;
                initialSideScaledEffectiveWidth = biggerSideWidth;
                initialPairWidth = biggerPairWidth;
                initialPairHeight = biggerPairHeight;
                m_host.Log($"Profile '{profilePart.Label}': MakeScaleBigger applied for break view, scale={layoutScale:F4}");
            }
            else
            {
                m_host.Log($"Profile '{profilePart.Label}': MakeScaleBigger skipped (scale={biggerScale:F4} would overflow), keeping scale={layoutScale:F4}");
            }
        }

        // Setting the front view scale also sets the scale of the projected side view, which uses
        // the style it was created with from the base view.
        frontView.Scale = layoutScale;
        // A broken side view is placed by its box width, which is what the break
        // ApplySideViewBreak cuts later aims to match; an unbroken one uses its real scaled width.
        // The pair is then centered horizontally in the cell.
        double renderedSideBoxWidth = shouldBreakSideView ? effectiveSideBoxWidth * layoutScale : initialSideScaledWidth;
        double renderedPairWidth = initialFrontScaledWidth + initialGap + renderedSideBoxWidth;
        double renderedPairLeft = cell.CenterX - renderedPairWidth / 2.0;
        double renderedPairCenterY = cell.CenterY;

        // With an ISO view below the pair, move the pair up towards a third of the cell height from
        // the top, but never so far that its top leaves the cell.
        if (placementOptions.PlaceProfileIsoView && metrics.MaxHeight > 0)
        {
            double isoCellHeight = Math.Max(cell.Top - cell.Bottom, 1d);
            double isoShiftCenterY = cell.Top - isoCellHeight / 3.0;
            // The clamp keeps the offset non-negative, so the pair only ever moves up from
            // CenterY. Taking the minimum with the top-anchored center stops a tall pair from
            // rising past the cell top.
            double isoShiftOffset = Math.Clamp(isoShiftCenterY - cell.CenterY, 0, isoCellHeight);
            double isoTopAnchored = cell.Top - initialPairHeight / 2.0;
            renderedPairCenterY = Math.Min(cell.CenterY + isoShiftOffset, isoTopAnchored);
            m_host.Log(
                $"Profile '{profilePart.Label}': ISO layout — pair centerY={renderedPairCenterY:F1} " +
                $"(1/3 from top={isoShiftCenterY:F1}, cell top {cell.Top:F1}, bottom {cell.Bottom:F1}).");
        }

        frontView.Center = m_host.InventorApp.TransientGeometry.CreatePoint2d(
            renderedPairLeft + initialFrontScaledWidth / 2.0,
            renderedPairCenterY);

        // The side view center sits half its box width past the front view and the gap, so both
        // views share one center line at the same Y.
        profileSideView.Center = m_host.InventorApp.TransientGeometry.CreatePoint2d(
            renderedPairLeft + initialFrontScaledWidth + initialGap + renderedSideBoxWidth / 2.0,
            renderedPairCenterY);
        bool showLabel = placementOptions.ViewLabelVisibility;
        ApplyViewLabelVisibility(frontView, showLabel);
        // The side view label is shown only when labels are on and position labels are suppressed.
        // The front view alone carries the label otherwise.
        ApplyViewLabelVisibility(profileSideView, showLabel && placementOptions.SuppressPositionLabels);

        // Front dimensions are added before the break is applied, and side dimensions after it, so
        // the side dimensions are created on the broken view.
        if (placementOptions.AutoDimension)
        {
            ApplyExtentDimensions([frontView], precisionOverride);
        }

        // This runs whether or not shouldBreakSideView was set. ApplySideViewBreak makes its own
        // decision from the side view's current width against six times its scaled height, and
        // reports whether a break was added.
        bool breakApplied = ApplySideViewBreak(
            profileSideView,
            metrics.SideHeight * layoutScale,
            placementOptions.BreakSymbolCount,
            placementOptions.BreakGapMm,
            placementOptions.BreakDisplayLevel,
            placementOptions.BreakStructural);

        if (placementOptions.AutoDimension)
        {
            ApplyExtentDimensions([profileSideView], precisionOverride);
        }

        if (placementOptions.ModelDimensions)
        {
            var dimensionViews = new List<DrawingView> { frontView };
            // A broken side view is left out of model dimensions; only an unbroken side view gets
            // them together with the front view.
            if (!breakApplied)
            {
                dimensionViews.Add(profileSideView);
            }
            ApplyModelDimensionsToViews(dimensionViews);
        }

        if (placementOptions.PlaceProfileIsoView)
        {
            // Any failure while placing the ISO view is logged and swallowed, so the front and
            // side views stay on the sheet and the method still returns true.
            try
            {
                double isoCenterX = frontView.Center.X;
                double isoCellHeight = Math.Max(cell.Top - cell.Bottom, 1d);
                // The ISO view aims at a third of the cell height from the bottom, but its center
                // is kept at least half the scaled front width plus 0.5 above the bottom. Example:
                // a cell from 0 to 30 with a front width of 24 gives a target of 10 and a minimum
                // of 12.5, so 12.5 is used.
                double isoTargetCenterY = cell.Bottom + isoCellHeight / 3.0;
                double isoHalfWidth = initialFrontScaledWidth / 2d;
                double isoCenterYMin = cell.Bottom + isoHalfWidth + 0.5;
                double isoCenterY = Math.Max(isoTargetCenterY, isoCenterYMin);

                // The ISO view is projected from the side view with a shaded style, so it can
                // inherit that view's break unless inheritance is turned off below.
                var profileIsoView = profilesSheet.DrawingViews.AddProjectedView(
                    profileSideView,
                    m_host.InventorApp.TransientGeometry.CreatePoint2d(isoCenterX, isoCenterY),
                    DrawingViewStyleEnum.kShadedDrawingViewStyle);

                // Keep the ISO view from inheriting the break of the side view it projects from.
                if (!placementOptions.BreakIsoView)
                {
                    try
                    {
                        // A failure to turn off break inheritance is only logged, and the ISO view
                        // is kept with whatever break it inherited.
                        profileIsoView.InheritBreak = false;
                    }
                    catch (Exception ex)
                    {
                        m_host.Log("Profile ISO: failed to disable break inheritance.", ex);
                    }
                }

                profileIsoView.Name = placementOptions.SuppressPositionLabels
                    ? "ISO"
                    : $"{profilePart.Label} ISO";
                ApplyViewLabelVisibility(profileIsoView, showLabel && placementOptions.SuppressPositionLabels);

                // Clamp the ISO view's center so the view, at its actual rendered size, stays inside the cell.
                double isoViewHalfWidth = profileIsoView.Width / 2d;
                double isoHalfHeight = profileIsoView.Height / 2d;
                double clampedIsoCenterX = isoCenterX;
                // The clamp bounds leave a 0.5 margin inside the cell edges on each side. When the
                // view is wider than the cell the lower bound passes the upper one, and the clamp
                // on that axis is skipped instead of letting Math.Clamp throw.
                double cellLeft = cell.Left + isoViewHalfWidth + 0.5;
                double cellRight = cell.Right - isoViewHalfWidth - 0.5;
                if (cellLeft <= cellRight)
                {
                    clampedIsoCenterX = Math.Clamp(clampedIsoCenterX, cellLeft, cellRight);
                }
                double clampedIsoCenterY = isoCenterY;
                // The same rule applies vertically, using the ISO view's real rendered height and
                // not the estimate used for the first position.
                double cellBottom = cell.Bottom + isoHalfHeight + 0.5;
                double cellTop = cell.Top - isoHalfHeight - 0.5;
                if (cellBottom <= cellTop)
                {
                    clampedIsoCenterY = Math.Clamp(clampedIsoCenterY, cellBottom, cellTop);
                }
                profileIsoView.Center = m_host.InventorApp.TransientGeometry.CreatePoint2d(
                    clampedIsoCenterX, clampedIsoCenterY);
                m_host.Log(
                    $"Profile '{profilePart.Label}': ISO centered at x={clampedIsoCenterX:F1} y={clampedIsoCenterY:F1} " +
                    $"(size {profileIsoView.Width:F1} x {profileIsoView.Height:F1}, " +
                    $"1/3 from bottom={isoTargetCenterY:F1}).");

                // Baseline extent dimensions for the ISO view, gated independently from AutoDimension.
                if (placementOptions.ApplyIsoExtentDimensions)
                {
                    // Runs only for a successfully placed ISO view, and is skipped if an earlier
                    // step in this try block threw.
                    ApplyExtentDimensions([profileIsoView], precisionOverride);
                }
            }
            catch (Exception ex)
            {
                m_host.Log($"Profile '{profilePart.Label}': could not place the ISO view.", ex);
            }
        }

        return true;
    }

    private static Sheet? FindSheetWithPartsList(DrawingDocument drawingDocument)
    {
        ArgumentNullException.ThrowIfNull(drawingDocument);

        // Returns the first sheet, in the document's sheet order, that has at least one parts
        // list, or null when no sheet has one.
        foreach (Sheet sheet in drawingDocument.Sheets)
        {
            if (sheet.PartsLists.Count > 0)
            {
                return sheet;
            }
        }

        return null;
    }

    private static bool IsSupportedPartFile(string fileName)
    {
        if (string.IsNullOrWhiteSpace(fileName))
        {
            return false;
        }

        // Only .ipt files count, compared case-insensitively, and null or blank names are rejected
        // before any extension is read.
        return string.Equals(Path.GetExtension(fileName), ".ipt", StringComparison.OrdinalIgnoreCase);
    }

    private PartDocument? TryGetProfilePartFromPartsListRow(PartsListRow row)
    {
        ArgumentNullException.ThrowIfNull(row);

        try
        {
            ObjectsEnumerator referencedRows = row.ReferencedRows;
            m_host.Log($"Profiles sheet row referenced row count: {referencedRows.Count}.");
            if (referencedRows.Count == 0)
            {
                m_host.Log("Profiles sheet parts list row had no referenced BOM rows.");
            }

            bool sawAnyFile = false;

            // Referenced rows and component definitions are 1-based Inventor collections. Each
            // entry that is not a DrawingBOMRow, or whose BOM row is null, is logged and skipped,
            // so one bad entry does not end the search.
            for (int referencedRowIndex = 1; referencedRowIndex <= referencedRows.Count; referencedRowIndex++)
            {
                if (referencedRows[referencedRowIndex] is not DrawingBOMRow drawingBomRow)
                {
                    m_host.Log("Profiles sheet parts list row referenced item was not a DrawingBOMRow.");
                    continue;
                }

                BOMRow? bomRow = drawingBomRow.BOMRow;
                if (bomRow is null)
                {
                    m_host.Log("Profiles sheet parts list row BOM row was null.");
                    continue;
                }

                ComponentDefinitionsEnumerator componentDefinitions = bomRow.ComponentDefinitions;
                m_host.Log($"Profiles sheet BOM row component definition count: {componentDefinitions.Count}.");
                for (int definitionIndex = 1; definitionIndex <= componentDefinitions.Count; definitionIndex++)
                {
                    ComponentDefinition definition = componentDefinitions[definitionIndex];
                    Document? modelDocument = null;
                    try
                    {
                        // Document lookup failures of any exception type are logged and treated as
                        // a missing document, and the loop moves to the next definition.
                        modelDocument = (Document)definition.Document;
                    }
                    catch (Exception ex)
                    {
                        m_host.Log("Profiles sheet component definition document lookup failed.", ex);
                    }

                    if (modelDocument is null)
                    {
                        continue;
                    }

                    // The flag is set as soon as a document exists, before the extension and type
                    // checks, so a row that points only at non-part files does not log the "no
                    // referenced files" message.
                    sawAnyFile = true;
                    string modelFileName = string.Empty;
                    try
                    {
                        // A failed file name lookup leaves an empty name, which
                        // IsSupportedPartFile rejects.
                        modelFileName = modelDocument.FullFileName ?? string.Empty;
                    }
                    catch (Exception ex)
                    {
                        m_host.Log("Profiles sheet model document full file name lookup failed.", ex);
                    }

                    string fileLabel = Path.GetFileName(modelFileName);
                    m_host.Log($"Profiles sheet parts list member file: '{fileLabel}'.");
                    if (!IsSupportedPartFile(modelFileName))
                    {
                        continue;
                    }

                    if (modelDocument is not PartDocument profilePart)
                    {
                        m_host.Log("Profiles sheet model document was not a part document.");
                        continue;
                    }

                    // The part is accepted only when the G_L property resolves to a non-null
                    // value. A part without it is skipped, and the search goes on to later
                    // definitions and rows.
                    string? partNumber = GetCustomPropertyValue(profilePart, "G_L");
                    if (partNumber is null)
                    {
                        m_host.Log($"Profiles sheet G_L lookup for '{Path.GetFileName(profilePart.FullFileName)}': <missing>.");
                        continue;
                    }

                    m_host.Log($"Profiles sheet G_L lookup for '{Path.GetFileName(profilePart.FullFileName)}': '{partNumber}'.");

                    // The first accepted part is returned right away, so when a row references
                    // several qualifying parts, the later ones are never examined.
                    return profilePart;
                }
            }

            if (!sawAnyFile)
            {
                m_host.Log("Profiles sheet parts list row had no referenced files.");
            }
        }
        catch (COMException ex)
        {
            // Only COM exceptions are caught here, and they end the whole row inspection with a
            // null result.
            m_host.Log("Profiles sheet parts list row inspection failed with a COM exception.", ex);
        }

        return null;
    }

    private static string? GetCustomPropertyValue(PartDocument partDocument, string propertyName)
    {
        ArgumentNullException.ThrowIfNull(partDocument);
        ArgumentException.ThrowIfNullOrWhiteSpace(propertyName);

        try
        {
            PropertySets propertySets = partDocument.PropertySets;
            // The property sets are searched in this order, and the first set that holds the
            // property decides the result.
            string[] propertySetNames =
            [
                "Inventor User Defined Properties",
                "Design Tracking Properties",
                "Inventor Document Summary Information",
                "Inventor Summary Information"
            ];

            foreach (string propertySetName in propertySetNames)
            {
                try
                {
                    // A missing property set or property throws a COMException, which is swallowed
                    // so the search moves to the next set. A property whose value is null returns
                    // null at once, without checking the later sets.
                    Property? property = propertySets[propertySetName][propertyName];
                    if (property is not null)
                    {
                        return property.Value?.ToString();
                    }
                }
                catch (COMException)
                {
                }
            }
        }
        catch (COMException)
        {
        }

        return null;
    }

    private static double GetTitleBlockWidth(Sheet sheet)
    {
        ArgumentNullException.ThrowIfNull(sheet);
        // Returns 0 when the sheet has no title block or the title block has no range box. The Abs
        // makes the result independent of which corner holds the larger X.
        if (sheet.TitleBlock?.RangeBox is null)
        {
            return 0;
        }

        return Math.Abs(sheet.TitleBlock.RangeBox.MaxPoint.X - sheet.TitleBlock.RangeBox.MinPoint.X);
    }

    private static ProfileViewInfo GetProfileViewInfo(DrawingDocument drawingDocument, PartDocument profilePart, DrawingView frontView)
    {
        ArgumentNullException.ThrowIfNull(drawingDocument);
        ArgumentNullException.ThrowIfNull(profilePart);
        ArgumentNullException.ThrowIfNull(frontView);

        // The label always starts with "Pos " and falls back to "Pos ?" when no parts list row
        // references the part.
        string partLabel = "Pos " + GetProfilePartPosition(drawingDocument, profilePart);

        return new ProfileViewInfo(
            frontView,
            frontView,
            partLabel,
            frontView.Height);
    }

    private static string GetProfilePartPosition(DrawingDocument drawingDocument, Document document)
    {
        ArgumentNullException.ThrowIfNull(drawingDocument);
        ArgumentNullException.ThrowIfNull(document);

        try
        {
            // COM errors during the parts list search are swallowed, and a blank result also gives
            // "?", so callers always get a non-empty string.
            string? partsListPosition = GetPartsListPosition(drawingDocument, document);
            if (!string.IsNullOrWhiteSpace(partsListPosition))
            {
                return partsListPosition.Trim();
            }
        }
        catch (COMException)
        {
        }

        return "?";
    }

    private static string? GetPartsListPosition(DrawingDocument drawingDocument, Document document)
    {
        ArgumentNullException.ThrowIfNull(drawingDocument);
        ArgumentNullException.ThrowIfNull(document);

        // Sheets is 1-based, so Sheets[1] is the first sheet. It is searched first, and the loop
        // below then searches the rest in order.
        Sheet? firstSheet = drawingDocument.Sheets.Count >= 1 ? drawingDocument.Sheets[1] : null;
        if (firstSheet is not null)
        {
            string? position = TryGetPartsListPositionFromSheet(firstSheet, document);
            if (!string.IsNullOrWhiteSpace(position))
            {
                return position;
            }
        }

        foreach (Sheet sheet in drawingDocument.Sheets)
        {
            // Sheets are skipped by case-insensitive name comparison, which removes the first
            // sheet from the second pass without comparing object identity.
            if (firstSheet is not null && string.Equals(sheet.Name, firstSheet.Name, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            string? position = TryGetPartsListPositionFromSheet(sheet, document);
            if (!string.IsNullOrWhiteSpace(position))
            {
                return position;
            }
        }

        return null;
    }

    private static string? TryGetPartsListPositionFromSheet(Sheet sheet, Document document)
    {
        ArgumentNullException.ThrowIfNull(sheet);
        ArgumentNullException.ThrowIfNull(document);

        foreach (object partsListObject in sheet.PartsLists)
        {
            // Parts lists are searched in collection order and their rows in order, and the first
            // row that references the document and has a non-blank position wins.
            PartsList partsList = (PartsList)partsListObject;
            foreach (PartsListRow row in partsList.PartsListRows)
            {
                if (!RowReferencesDocument(row, document))
                {
                    continue;
                }

                string position = GetPartsListRowPosition(row);
                if (!string.IsNullOrWhiteSpace(position))
                {
                    return position;
                }
            }
        }

        return null;
    }

    private static bool RowReferencesDocument(PartsListRow row, Document document)
    {
        ArgumentNullException.ThrowIfNull(row);
        ArgumentNullException.ThrowIfNull(document);

        try
        {
            ObjectsEnumerator referencedRows = row.ReferencedRows;
            // A row matches when any component definition behind any of its referenced BOM rows
            // has the same full file name as the document, compared case-insensitively. Entries
            // that are not DrawingBOMRows, null BOM rows and definitions without a document are
            // skipped. A COM error anywhere returns false.
            for (int referencedRowIndex = 1; referencedRowIndex <= referencedRows.Count; referencedRowIndex++)
            {
                if (referencedRows[referencedRowIndex] is not DrawingBOMRow drawingBomRow)
                {
                    continue;
                }

                BOMRow? bomRow = drawingBomRow.BOMRow;
                if (bomRow is null)
                {
                    continue;
                }

                ComponentDefinitionsEnumerator componentDefinitions = bomRow.ComponentDefinitions;
                for (int definitionIndex = 1; definitionIndex <= componentDefinitions.Count; definitionIndex++)
                {
                    if (componentDefinitions[definitionIndex].Document is not Document modelDocument)
                    {
                        continue;
                    }

                    if (string.Equals(modelDocument.FullFileName, document.FullFileName, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }
        }
        catch (COMException)
        {
        }

        return false;
    }

    private static string GetPartsListRowPosition(PartsListRow row)
    {
        ArgumentNullException.ThrowIfNull(row);

        PartsList? parent = row.Parent;
        if (parent is null)
        {
            return string.Empty;
        }

        for (int columnIndex = 1; columnIndex <= parent.PartsListColumns.Count; columnIndex++)
        {
            // Column titles are trimmed and compared case-insensitively, so " Pos " and "POSITION"
            // both match.
            string columnTitle = parent.PartsListColumns[columnIndex].Title?.Trim() ?? string.Empty;

            if (string.Equals(columnTitle, "ITEM", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(columnTitle, "POS", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(columnTitle, "POSITION", StringComparison.OrdinalIgnoreCase))
            {
                // A matching column with a blank cell does not stop the search; later matching
                // columns are still tried.
                string position = row[columnIndex].Value?.Trim() ?? string.Empty;
                if (!string.IsNullOrWhiteSpace(position))
                {
                    return position;
                }
            }
        }

        // When no titled column gives a value, the first column's trimmed value is used, which may
        // be empty.
        return row[1].Value?.Trim() ?? string.Empty;
    }

    private static string GetPartNumber(PropertySets propertySets)
    {
        ArgumentNullException.ThrowIfNull(propertySets);

        try
        {
            // The null-conditional chain and the COMException handler both lead to an empty string
            // when the set, the property or its value is missing.
            return propertySets["Design Tracking Properties"]?["Part Number"]?.Value?.ToString() ?? string.Empty;
        }
        catch (COMException)
        {
            return string.Empty;
        }
    }

    private bool ApplySideViewBreak(
        DrawingView sideView,
        double profileHeight,
        int symbolCount,
        double breakGapMm,
        int displayLevel,
        bool breakStructural)
    {
        ArgumentNullException.ThrowIfNull(sideView);

        // No break is added unless the side view is wider than six times the scaled profile
        // height. Example: height 5 requires a width above 30.
        if (profileHeight <= 0 || sideView.Width <= 0 || sideView.Width <= 6.0 * profileHeight)
        {
            return false;
        }

        double halfSideViewWidth = sideView.Width / 2.0;
        // Each break point sits two profile heights in from its end of the view, so two heights
        // stay visible on each side of the removed middle. Example: width 60 and height 5 give a
        // half width of 30 and distanceIn 20.
        double distanceIn = halfSideViewWidth - 2.0 * profileHeight;
        if (distanceIn <= 0)
        {
            return false;
        }

        // A positive gap setting is divided by 10 to turn millimetres into the centimetre units of
        // the Inventor API. Otherwise the gap is 35% of the profile height with a floor of 0.1.
        // Example: 5 mm gives 0.5; a setting of 0 and height 5 give 1.75.
        double gapMm = breakGapMm > 0 ? breakGapMm / 10.0 : Math.Max(profileHeight * 0.35, 0.1);
        // The symbol count is clamped to 1..3 and the display level to 1..10 before they are
        // passed to BreakOperations.Add.
        int symbolCountClamped = Math.Clamp(symbolCount, 1, 3);
        int displayLevelClamped = Math.Clamp(displayLevel, 1, 10);
        // The break points are placed on a horizontal line through the view's Position, at equal
        // distances to its left and right.
        Point2d sideViewPosition = m_host.InventorApp.TransientGeometry.CreatePoint2d(
            sideView.Position.X,
            sideView.Position.Y);
        Point2d leftBreakPoint = m_host.InventorApp.TransientGeometry.CreatePoint2d(
            sideViewPosition.X - distanceIn,
            sideViewPosition.Y);
        Point2d rightBreakPoint = m_host.InventorApp.TransientGeometry.CreatePoint2d(
            sideViewPosition.X + distanceIn,
            sideViewPosition.Y);

        // A drawing view's parent is its sheet, and the sheet's parent is the drawing document,
        // which is updated so the view sizes are current before the break is added. Update
        // failures are ignored.
        DrawingDocument sideViewDrawingDocument = (DrawingDocument)sideView.Parent.Parent;
        try
        {
            sideViewDrawingDocument.Update();
        }
        catch
        {
        }

        m_host.Log($"ApplySideViewBreak: adding break to '{sideView.Name}' (width={sideView.Width:F2}, height={profileHeight:F2}).");
        // Exceptions from adding the break are not caught here and reach the caller, which then
        // places no ISO view and returns nothing.
        sideView.BreakOperations.Add(
            BreakOrientationEnum.kHorizontalBreakOrientation,
            leftBreakPoint,
            rightBreakPoint,
            breakStructural
                ? BreakStyleEnum.kStructuralBreakStyle
                : BreakStyleEnum.kRectangularBreakStyle,
            displayLevelClamped,
            gapMm,
            symbolCountClamped);
        m_host.Log($"ApplySideViewBreak: break added to '{sideView.Name}'.");

        try
        {
            // Ending any active command and clearing the selection are attempted separately, and a
            // failure in either is only logged.
            m_host.InventorApp.CommandManager.StopActiveCommand();
        }
        catch (Exception ex)
        {
            m_host.Log("ApplySideViewBreak: StopActiveCommand failed (non-fatal).", ex);
        }

        // Clear the selection so the new break is not left selected on the drawing.
        try
        {
            sideViewDrawingDocument.SelectSet.Clear();
        }
        catch (Exception ex)
        {
            m_host.Log("ApplySideViewBreak: SelectSet.Clear() failed (non-fatal).", ex);
        }

        // One more document update so the broken view re-renders with the new break.
        try
        {
            sideViewDrawingDocument.Update();
        }
        catch
        {
        }

        // IsUpdateComplete is read (not spun on) — it reports whether the redraw has already finished.
        bool updateComplete;
        try
        {
            // If reading IsUpdateComplete fails, it is logged as complete. The value only goes
            // into the log and does not change the returned true.
            updateComplete = sideView.IsUpdateComplete;
        }
        catch
        {
            updateComplete = true;
        }

        m_host.Log($"ApplySideViewBreak: break settled for '{sideView.Name}' (width={sideView.Width:F2}, updateComplete={updateComplete}).");
        return true;
    }
}
