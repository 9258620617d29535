/*
 * Builds the drawing layout for a model. Scale helpers size views against the sheet border minus
 * the title-block column, and a flat-pattern view goes either in the right strip or beside the ISO
 * view in the lower half. A structured parts list is added by trying several sources, levels and
 * anchors until one succeeds. A separate routine copies the active sheet, clears it, and fills it
 * with one exploded-assembly ISO view from a presentation document that it opens and always
 * closes. All layout helpers work from the LayoutBounds given by GetLayoutBounds and the usable
 * width derived from them, and placement generally adds a view first, measures it, then rescales
 * and recentres it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using Inventor;
using PropertyTools.Modules;
using DrawingDocument = Inventor.DrawingDocument;

namespace DrawingModule;

public sealed partial class DrawingModule
{
    /// <summary>
    /// Creates a structured parts list by trying each source, level and anchor with two Add calls
    /// each, stopping at the first success; three sources give up to 24 Add calls. When all fail it
    /// throws the last caught failure. Exception types other than the three the try helpers catch
    /// escape at once, and the finally block still aborts the transaction.
    /// </summary>
    private PartsList AddStructuredPartsList(Sheet sheet, _Document modelDocument, DrawingView parentView, Point2d initialAnchorPoint)
    {
        // Holds the most recent failure from the try helpers, passed by ref so each failed attempt
        // overwrites it.
        Exception lastError = null;
        // The sheet's parent is cast to the drawing that owns it; the cast throws if the parent is
        // any other type.
        var drawing      = (DrawingDocument)sheet.Parent;
        // The second anchor is the centre of the sheet, half its width and half its height.
        var pointNearTopRight = m_host.InventorApp.TransientGeometry.CreatePoint2d(sheet.Width * 0.5, sheet.Height * 0.5);
        // For each source and anchor round, the plain structured level is tried before the
        // all-levels variant.
        var levels       = new[] { PartsListLevelEnum.kStructured, PartsListLevelEnum.kStructuredAllLevels };

        // Anchor variations: the supplied anchor first, then the middle of the sheet.
        var anchors = new[] { initialAnchorPoint, pointNearTopRight };
        // Labels line up index by index with the anchors array and only feed the log text.
        var anchorLabels = new[] { "titleBlock", "midSheet" };

        // Ensure the exact document that owns the sheet is active before the Add call.
        try
        {
            // Activates the owning drawing only when another document is active, then the sheet; a
            // failure here is only logged and the attempts still run.
            if (m_host.InventorApp.ActiveDocument != drawing)
            {
                ((_Document)drawing).Activate();
            }
            sheet.Activate();
        }
        catch (System.Exception exception)
        {
            m_host.Log("Parts list: failed to activate drawing/sheet before Add.", exception);
        }

        // Sources tried in order: the parent view, the model, then the view's referenced model when it differs.
        object viewRefModel = null;
        // Any exception while reading the referenced document is ignored and leaves viewRefModel
        // null, so only the view and the model are tried.
        try
        {
            viewRefModel = parentView.ReferencedDocumentDescriptor?.ReferencedDocument;
        }
        catch
        {
        }
        // Sources are tried in list order, so the view always goes before the model.
        var sources = new List<(object Source, string Label)>
        {
            (parentView, "view"),
            (modelDocument, "model"),
        };
        // Reference equality keeps the same document object from being tried twice as both model
        // and view reference.
        if (viewRefModel is not null && !ReferenceEquals(viewRefModel, modelDocument))
        {
            sources.Add((viewRefModel, "viewRefModel"));
        }

        // Diagnostic context emitted once up front so the rotating log shows what inputs we had.
        try
        {
            // The path lookup has its own catch so a failing descriptor still lets the rest of the
            // diagnostic line be written, with (null) shown for the path.
            string viewRefPath = null;
            try
            {
                viewRefPath = parentView.ReferencedDocumentDescriptor?.FullDocumentName
                              ?? parentView.ReferencedFile?.FullFileName;
            }
            catch
            {
            }
            m_host.Log(
                $"Parts list Add prep: view='{parentView.Name}'; viewType={parentView.ViewType}; " +
                $"modelType={modelDocument.DocumentType}; model='{modelDocument.DisplayName}'; " +
                $"viewRef='{viewRefPath ?? "(null)"}'; partsListsOnSheet={sheet.PartsLists.Count}; " +
                $"silent={m_host.InventorApp.SilentOperation}.");
        }
        catch (System.Exception exception)
        {
            m_host.Log("Parts list Add prep diagnostics failed.", exception);
        }

        // Wrap the attempts in a transaction so a failed Add doesn't leave the sheet in a half-rolled-back state.
        Transaction transaction = null;
        try
        {
            // If no transaction starts, transaction stays null, so the null-conditional End calls
            // and the finally block do nothing.
            transaction = m_host.InventorApp.TransactionManager.StartTransaction((_Document)drawing, "Place parts list");
        }
        catch (System.Exception exception)
        {
            m_host.Log("Parts list: could not start transaction; continuing without one.", exception);
        }

        try
        {
            // Nesting order is source, then level, then anchor, then the two Add variants, so
            // every level and anchor is exhausted for the view before the model is tried.
            foreach (var (source, sourceLabel) in sources)
            {
                foreach (var level in levels)
                {
                    for (var anchorIndex = 0; anchorIndex < anchors.Length; anchorIndex++)
                    {
                        var candidateAnchor = anchors[anchorIndex];
                        var contextBase = $"source={sourceLabel}; level={level}; anchor={anchorLabels[anchorIndex]}";

                        // Attempt 1: default numbering scheme.
                        if (TryAddPartsListMinimal(sheet, source, candidateAnchor, level, $"{contextBase}; opts=minimal", out var created, ref lastError))
                        {
                            // Ending the transaction and nulling it before returning keeps the
                            // finally block from aborting the committed parts list.
                            transaction?.End();
                            transaction = null;
                            return created;
                        }

                        // Attempt 2: numbering scheme passed explicitly as Type.Missing.
                        if (TryAddPartsListFull(sheet, source, candidateAnchor, level, Type.Missing, $"{contextBase}; opts=missingNumbering", out created, ref lastError))
                        {
                            transaction?.End();
                            transaction = null;
                            return created;
                        }
                    }
                }
            }
        }
        finally
        {
            // A live transaction remains here only when every attempt failed or an uncaught
            // exception is leaving; Abort rolls back what the failed attempts left, and its own
            // failure is swallowed so the original outcome stands.
            if (transaction is not null)
            {
                try { transaction.Abort(); } catch { }
            }
        }
        // The exception thrown is the one from the final failed Add, that is, the last source,
        // level and anchor tried.
        throw lastError ?? new InvalidOperationException("Structured parts list could not be created.");
    }

    /// <summary>
    /// Adds a parts list with the default numbering scheme. Logs invocation context on failure.
    /// </summary>
    private bool TryAddPartsListMinimal(
        Sheet sheet, object source, Point2d anchor, PartsListLevelEnum level,
        string attemptLabel, out PartsList partsList, ref Exception lastError)
    {
        // partsList is null on every failure path, so callers should read it only after a true
        // result.
        partsList = null;
        try
        {
            // The numbering scheme is Type.Missing here; the last two arguments match those in the
            // other helper.
            partsList = sheet.PartsLists.Add(source, anchor, level, Type.Missing, 1, true);
            m_host.Log($"Parts list added ({attemptLabel}).");
            return true;
        }
        catch (Exception exception)
            when (exception is ArgumentException or InvalidOperationException or COMException)
        {
            // Only these three types count as a failed attempt; any other exception propagates to
            // the caller and ends the whole search.
            lastError = exception;
            m_host.Log(
                $"Parts list add failed ({attemptLabel}): {exception.GetType().Name}: {exception.Message}");
            return false;
        }
    }

    /// <summary>Same data, but passes the given numbering scheme explicitly.</summary>
    private bool TryAddPartsListFull(
        Sheet sheet, object source, Point2d anchor, PartsListLevelEnum level,
        object numberingScheme, string attemptLabel, out PartsList partsList, ref Exception lastError)
    {
        partsList = null;
        try
        {
            partsList = sheet.PartsLists.Add(source, anchor, level, numberingScheme, 1, true);
            m_host.Log($"Parts list added ({attemptLabel}).");
            return true;
        }
        catch (Exception exception)
            when (exception is ArgumentException or InvalidOperationException or COMException)
        {
            lastError = exception;
            m_host.Log(
                $"Parts list add failed ({attemptLabel}): {exception.GetType().Name}: {exception.Message}");
            return false;
        }
    }

    /// <summary>
    /// Adds a flat-pattern view of the part and places it, moving the ISO view as well when the
    /// lower-half layout is used. Only InvalidOperationException and COMException are caught and
    /// logged, so the drawing continues without the flat pattern; other exceptions propagate.
    /// </summary>
    private void TryPlaceFlatPatternOnLayoutSheet(
        Sheet              layoutSheet,
        _Document          partDocument,
        double             scale,
        LayoutBounds       layoutBounds,
        double             usableHorizontalSpace,
        double             margin,
        bool               showViewLabel,
        bool               hiddenLinesRemoved,
        DrawingView        isoView)
    {
        ArgumentNullException.ThrowIfNull(layoutSheet, nameof(layoutSheet));
        ArgumentNullException.ThrowIfNull(partDocument, nameof(partDocument));

        try
        {
            // Ensure flat pattern data exists.
            if (partDocument is PartDocument flatPartDocumentForHome)
            {
                var homeComponentDefinition = flatPartDocumentForHome.ComponentDefinition;
                // For a part that is not sheet metal nothing is unfolded and the base view is
                // still attempted; a failure from it is caught below.
                if (homeComponentDefinition.Type == ObjectTypeEnum.kSheetMetalComponentDefinitionObject)
                {
                    var sheetMetalComponentDefinition = (SheetMetalComponentDefinition)homeComponentDefinition;
                    // Unfold runs only when no flat pattern exists, so an existing one is used
                    // unchanged.
                    if (!sheetMetalComponentDefinition.HasFlatPattern)
                    {
                        sheetMetalComponentDefinition.Unfold();
                    }
                }
            }

            var flatViewOptions = m_host.InventorApp.TransientObjects.CreateNameValueMap();
            // Setting SheetMetalFoldedModel to false asks AddBaseView for the flat pattern rather
            // than the folded part.
            flatViewOptions.Add("SheetMetalFoldedModel", false);

            // The view is first dropped near the top-right corner, inset by the margin, so its
            // width and height can be read; its final centre is set afterwards.
            var flatPatternView = layoutSheet.DrawingViews.AddBaseView(
                partDocument,
                m_host.InventorApp.TransientGeometry.CreatePoint2d(layoutBounds.Right - margin, layoutBounds.Top - margin),
                scale,
                ViewOrientationTypeEnum.kDefaultViewOrientation,
                hiddenLinesRemoved
                    ? DrawingViewStyleEnum.kHiddenLineRemovedDrawingViewStyle
                    : DrawingViewStyleEnum.kHiddenLineDrawingViewStyle,
                null,
                null,
                flatViewOptions);
            flatPatternView.Name = "Flat pattern";

            // Fit in the right-side strip if possible; otherwise place beside the ISO view in the lower half, shrinking only when needed.
            var width = flatPatternView.Width;
            var height = flatPatternView.Height;
            // cellWidth is the X where the strip right of the usable space begins; with Left 0,
            // Right 50 and usable space 40 the strip is 10 wide.
            var cellWidth = layoutBounds.Left + usableHorizontalSpace;
            var availableWidth = System.Math.Max(layoutBounds.Right - cellWidth, 0.0);
            double centerX;
            double centerY;
            // The right strip is used only when the view fits its width minus a margin on each
            // side and fits the top half: a 10-wide strip with margin 1 takes views up to 8 wide.
            if (width <= (availableWidth - 2.0 * margin) && height <= (layoutBounds.Height / 2.0))
            {
                // Centred in the strip and hung from the top: with the numbers above X is 45, and
                // the view's top edge sits at Top minus margin.
                centerX = cellWidth + availableWidth / 2.0;
                centerY = layoutBounds.Top - margin - (height / 2.0);
            }
            else
            {
                // The fallback cell is the usable width and half the layout height, each minus two
                // margins and floored at zero.
                var horizontalCellWidth = System.Math.Max(usableHorizontalSpace - 2.0 * margin, 0.0);
                var horizontalCellHeight = System.Math.Max(layoutBounds.Height / 2.0 - 2.0 * margin, 0.0);
                // Without an ISO view its width counts as zero, though maxFlatWidth still
                // subtracts the fixed 2.0 gap.
                var isoWidthPlaceholder = isoView?.Width ?? 0.0;
                const double flatToIsoGap = 2.0;
                var maxFlatWidth = System.Math.Max(horizontalCellWidth - isoWidthPlaceholder - flatToIsoGap, 0.0);
                // Example: cell 38 by 13 and ISO 12 wide give maxFlatWidth 24; a 30 by 10 view
                // gives ratios 0.8 and 1.3, and 0.8 is the candidate.
                if (width > maxFlatWidth || height > horizontalCellHeight)
                {
                    var fitFlatScale = System.Math.Min(
                        maxFlatWidth / System.Math.Max(width, 0.001),
                        horizontalCellHeight / System.Math.Max(height, 0.001));
                    // The 0.001 floors on width and height and the clamp keep the candidate finite
                    // and in the same 0.001 to 1000 range as the other scale helpers.
                    fitFlatScale = System.Math.Clamp(fitFlatScale, MinimumScale, MaximumScale);
                    // The candidate replaces the scale only when it is smaller, so this step can
                    // shrink the view but never enlarge it; size is re-read because a new Scale
                    // changes Width and Height.
                    if (fitFlatScale < flatPatternView.Scale)
                    {
                        flatPatternView.Scale = fitFlatScale;
                        width = flatPatternView.Width;
                        height = flatPatternView.Height;
                    }
                }

                // Leftover width is split so the gap is at least 2.0: with cell 38, ISO 12 and
                // flat 20 the slack is 6 and the gap is 3.
                var horizontalSlack = System.Math.Max(horizontalCellWidth - isoWidthPlaceholder - width, 0.0);
                var gapBetween = isoView is not null ? System.Math.Max(flatToIsoGap, horizontalSlack * 0.5) : 0.0;
                var clusterWidth = isoWidthPlaceholder + gapBetween + width;
                // A cluster that fits is centred in the usable space: in the example 12 + 3 + 20 =
                // 35, so it starts 2.5 from Left; a wider one starts at Left plus margin.
                var clusterLeft = clusterWidth <= horizontalCellWidth
                    ? layoutBounds.Left + (usableHorizontalSpace - clusterWidth) / 2.0
                    : layoutBounds.Left + margin;
                // A quarter of the layout height above the bottom is the vertical middle of the
                // lower half, shared by both views.
                var cellBottom = layoutBounds.Bottom + layoutBounds.Height / 4.0;
                if (isoView is not null)
                {
                    // The ISO view's centre is moved so its left edge meets the cluster's left
                    // edge.
                    isoView.Center = m_host.InventorApp.TransientGeometry.CreatePoint2d(
                        clusterLeft + isoWidthPlaceholder / 2.0,
                        cellBottom);
                }

                // The flat view follows the ISO view and the gap: 2.5 + 12 + 3 + 10 = 27.5 in the
                // example.
                centerX = clusterLeft + isoWidthPlaceholder + gapBetween + width / 2.0;
                centerY = cellBottom;
            }

            flatPatternView.Center = m_host.InventorApp.TransientGeometry.CreatePoint2d(centerX, centerY);

            ApplyViewLabelVisibility(flatPatternView, showViewLabel);
            // The scale text uses the view's scale read after any shrinking above.
            ApplyScaleString(flatPatternView, flatPatternView.Scale);
            ApplyExtentDimensions([flatPatternView], null, true, true);
            m_host.Log($"Flat pattern view placed on layout sheet at scale {flatPatternView.Scale:F4}, center=({centerX:F2},{centerY:F2}).");
        }
        catch (InvalidOperationException exception)
        {
            m_host.Log("Flat pattern placement on layout sheet failed.", exception);
        }
        catch (COMException exception)
        {
            m_host.Log("Flat pattern placement on layout sheet failed (COM).", exception);
        }
    }

    /// <summary>
    /// Picks the point a new parts list is anchored at from the direction it grows in. The title
    /// block's top-right corner serves bottom-up tables and any direction other than the two known
    /// ones; top-down tables use the border's top-right. Whenever the needed range box is missing,
    /// the point falls back to the sheet's full width and height.
    /// </summary>
    private static Point2d GetPartsListAnchorPoint(Sheet sheet, PartsList partsList)
    {
        ArgumentNullException.ThrowIfNull(sheet, nameof(sheet));
        ArgumentNullException.ThrowIfNull(partsList, nameof(partsList));

        // Bottom-up: expands upward from the bottom-right (title block) corner. Use TB right edge so the box sits beside the block, not on top of the view above.
        if (partsList.TableDirection == TableDirectionEnum.kBottomUpDirection
            && sheet.TitleBlock?.RangeBox is not null)
        {
            // MaxPoint of the title block box is its top-right corner, so a bottom-up table starts
            // there and grows upward from the block.
            return sheet.TitleBlock.RangeBox.MaxPoint;
        }

        // Top-down: expands downward from the top-right corner of the sheet border.
        if (partsList.TableDirection == TableDirectionEnum.kTopDownDirection)
        {
            return GetBorderTopRight(sheet);
        }

        // Unknown direction: fall back to TB, then to (W, H).
        if (sheet.TitleBlock?.RangeBox is not null)
        {
            return sheet.TitleBlock.RangeBox.MaxPoint;
        }

        return GetFallbackBorderTopRight(sheet);
    }

    /// <summary>
    /// Returns the corner the table grows from, read from its current range box: bottom-right (max
    /// X, min Y) for bottom-up tables and top-right for every other direction, matching the corners
    /// GetPartsListAnchorPoint hands out.
    /// </summary>
    private Point2d GetCurrentPartsListAnchorPoint(PartsList partsList)
    {
        ArgumentNullException.ThrowIfNull(partsList, nameof(partsList));

        return partsList.TableDirection == TableDirectionEnum.kBottomUpDirection
            ? m_host.InventorApp.TransientGeometry.CreatePoint2d(
                partsList.RangeBox.MaxPoint.X,
                partsList.RangeBox.MinPoint.Y)
            : m_host.InventorApp.TransientGeometry.CreatePoint2d(
                partsList.RangeBox.MaxPoint.X,
                partsList.RangeBox.MaxPoint.Y);
    }

    /// <summary>Top-right of the sheet border, or of the sheet itself when no border is available.</summary>
    private static Point2d GetBorderTopRight(Sheet sheet)
    {
        ArgumentNullException.ThrowIfNull(sheet, nameof(sheet));

        return sheet.Border?.RangeBox is not null
            ? sheet.Border.RangeBox.MaxPoint
            : GetFallbackBorderTopRight(sheet);
    }

    /// <summary>
    /// Final fallback when no border / title block range is available: top-right in sheet model space (W, H) using dynamics.
    /// </summary>
    private static Point2d GetFallbackBorderTopRight(Sheet sheet)
    {
        ArgumentNullException.ThrowIfNull(sheet, nameof(sheet));

        // The method is static and has no host, so transient geometry is reached through the
        // sheet's parent document and that document's parent, bound late through dynamic; a parent
        // without those members fails at run time.
        dynamic parent = sheet.Parent;
        dynamic tg     = parent.Parent.TransientGeometry;
        return tg.CreatePoint2d(sheet.Width, sheet.Height);
    }

    /// <summary>
    /// Returns one scale for the front, optional projected and optional ISO views: the smallest
    /// ratio of available space to measured size across the row and the ISO view, times
    /// LayoutScaleReductionFactor, clamped to 0.001 to 1000. Degenerate sizes or a non-finite or
    /// non-positive result give 1.0.
    /// </summary>
    private static double CalculateDrawingLayoutScale(
        double        usableHorizontalSpace,
        LayoutBounds  layoutBounds,
        ViewMetrics   frontMetrics,
        ViewMetrics   projectedMetrics,
        ViewMetrics   isoMetrics,
        double        projectedSpacing,
        double        margin,
        bool          includeProjectedView,
        bool          includeIsoView)
    {
        // The usable width never falls below half the layout width, however wide the title-block
        // column or margin.
        var usableWidth = System.Math.Max(usableHorizontalSpace - 2.0 * margin, layoutBounds.Width * 0.5);
        // ISO is placed on the lower strip; size it against its half-height vertical envelope so it can't overlap the top view.
        var usableHeight = includeIsoView
            ? System.Math.Max(layoutBounds.Height / 2.0 - 2.0 * margin, layoutBounds.Height * 0.2)
            : System.Math.Max(layoutBounds.Height - 2.0 * margin, layoutBounds.Height * 0.5);

        // Front and projected views share one row.
        var combinedWidth = includeProjectedView
            ? frontMetrics.Width + projectedSpacing + projectedMetrics.Width
            : frontMetrics.Width;
        // The ISO view sits in its own strip, so it only widens the row when it is wider than
        // front and projected together.
        if (includeIsoView)
        {
            combinedWidth = System.Math.Max(combinedWidth, isoMetrics.Width);
        }

        var combinedHeight   = System.Math.Max(frontMetrics.Height, includeProjectedView ? projectedMetrics.Height : 0.0);
        // Example: usable 38 by 13 with an ISO view, front 10 by 6, projected 8 by 5 with spacing
        // 2, ISO 12 by 10: width ratio 38/20 = 1.9, row height ratio 13/6 is about 2.17, and the
        // ISO limit 13/10 = 1.3 wins.
        var fitToHeightScale = usableHeight / combinedHeight;
        if (includeIsoView)
        {
            // Same envelope as usableHeight in the ISO case, applied to the ISO view's own height.
            var isoVerticalEnvelope = System.Math.Max(layoutBounds.Height / 2.0 - 2.0 * margin, layoutBounds.Height * 0.2);
            fitToHeightScale = System.Math.Min(fitToHeightScale, isoVerticalEnvelope / isoMetrics.Height);
        }

        // A zero or negative row width or height returns 1.0 regardless of the ratios above.
        if (combinedWidth <= 0.0 || combinedHeight <= 0.0)
        {
            return DefaultScale;
        }

        var fitToUsableSpaceScale =
            System.Math.Min(usableWidth / combinedWidth, fitToHeightScale)
            * LayoutScaleReductionFactor;

        // Any NaN, infinite or non-positive result, such as one from negative view sizes, falls
        // back to 1.0.
        if (double.IsNaN(fitToUsableSpaceScale) || double.IsInfinity(fitToUsableSpaceScale) || fitToUsableSpaceScale <= 0.0)
        {
            return DefaultScale;
        }

        return System.Math.Clamp(fitToUsableSpaceScale, MinimumScale, MaximumScale);
    }

    /// <summary>
    /// Same fit as the layout scale, for one view. reserveBottomHalf limits the height to half the
    /// layout minus two margins, at least a fifth of the layout; otherwise the full height minus
    /// two margins, at least half. Example: usable 38 by 28 and a 19 by 7 view give ratios 2 and 4,
    /// so 2 times LayoutScaleReductionFactor.
    /// </summary>
    private static double CalculateSingleViewScale(double usableHorizontalSpace, LayoutBounds layoutBounds, ViewMetrics viewMetrics, double margin, bool reserveBottomHalf)
    {
        var usableWidth  = System.Math.Max(usableHorizontalSpace - 2.0 * margin, layoutBounds.Width * 0.5);
        var usableHeight = reserveBottomHalf
            ? System.Math.Max(layoutBounds.Height / 2.0 - 2.0 * margin, layoutBounds.Height * 0.2)
            : System.Math.Max(layoutBounds.Height - 2.0 * margin, layoutBounds.Height * 0.5);

        if (viewMetrics.Width <= 0.0 || viewMetrics.Height <= 0.0)
        {
            return DefaultScale;
        }

        var fitToWidth  = usableWidth  / viewMetrics.Width;
        var fitToHeight = usableHeight / viewMetrics.Height;
        var fitToSpace  = System.Math.Min(fitToWidth, fitToHeight) * LayoutScaleReductionFactor;

        if (double.IsNaN(fitToSpace) || double.IsInfinity(fitToSpace) || fitToSpace <= 0.0)
        {
            return DefaultScale;
        }

        return System.Math.Clamp(fitToSpace, MinimumScale, MaximumScale);
    }

    // ------------------------------------------------------------------
    // Phase C: presentation sheet ("Drawing – render") (stylized)
    // ------------------------------------------------------------------

    private static LayoutBounds GetLayoutBounds(Sheet sheet)
    {
        ArgumentNullException.ThrowIfNull(sheet, nameof(sheet));

        // The border's range box supplies min X, max Y, max X, min Y in that order; without a
        // border the whole sheet from the origin is used.
        if (sheet.Border?.RangeBox is not null)
        {
            return new LayoutBounds(
                sheet.Border.RangeBox.MinPoint.X,
                sheet.Border.RangeBox.MaxPoint.Y,
                sheet.Border.RangeBox.MaxPoint.X,
                sheet.Border.RangeBox.MinPoint.Y);
        }

        return new LayoutBounds(0.0, sheet.Height, sheet.Width, 0.0);
    }

    /// <summary>
    /// Width of the layout minus the title-block column, floored at half the layout width. Example:
    /// a 50-wide layout with an 18-wide title block gives 32; a block of zero width, or wider than
    /// half the sheet width, is ignored and the full 50 is returned.
    /// </summary>
    private static double GetUsableHorizontalSpace(Sheet sheet, LayoutBounds layoutBounds)
    {
        ArgumentNullException.ThrowIfNull(sheet, nameof(sheet));

        var fullWidth    = System.Math.Max(layoutBounds.Width, 0.0);
        var titleBlockRb = sheet.TitleBlock?.RangeBox;
        if (titleBlockRb is null)
        {
            return fullWidth;
        }

        var titleBlockWidth = System.Math.Abs(titleBlockRb.MaxPoint.X - titleBlockRb.MinPoint.X);
        if (titleBlockWidth <= 0.0 || titleBlockWidth > sheet.Width / 2.0)
        {
            return fullWidth;
        }

        // Floor example: a 30-wide block on a 70-wide sheet with a 50-wide layout leaves 20, which
        // is raised to 25.
        return System.Math.Max(fullWidth - titleBlockWidth, fullWidth * 0.5);
    }

    /// <summary>
    /// Horizontal space used to place views: leave room for the parts list when one is added; when there is no parts list, use most of the inner sheet.
    /// </summary>
    private static double GetLayoutUsableHorizontalSpace(Sheet sheet, LayoutBounds layoutBounds, bool placePartsList)
    {
        ArgumentNullException.ThrowIfNull(sheet, nameof(sheet));

        var basedOnGeometry = GetUsableHorizontalSpace(sheet, layoutBounds);
        // Without a parts list the space is widened to at least the layout width times
        // LayoutNoPartsListUsableWidthFactor and is never narrowed.
        return placePartsList
            ? basedOnGeometry
            : System.Math.Max(layoutBounds.Width * LayoutNoPartsListUsableWidthFactor, basedOnGeometry);
    }

    /// <summary>
    /// Opens the presentation document without showing it and builds a uniquely named sheet holding
    /// one exploded-assembly ISO view scaled to the border. It can add a parts list, then centres
    /// the view. The finally block closes the document even when a step throws.
    /// </summary>
    private void TryCreatePresentationSheet(
        DrawingDocument drawingDocument,
        string          presentationDocumentPath,
        MakeDrawingOptions drawingOptions,
        Sheet           reusableSheet = null)
    {
        ArgumentNullException.ThrowIfNull(drawingDocument, nameof(drawingDocument));
        ArgumentException.ThrowIfNullOrWhiteSpace(presentationDocumentPath, nameof(presentationDocumentPath));

        var presentationDocument = (PresentationDocument)m_host.InventorApp.Documents.Open(presentationDocumentPath, false);
        try
        {
            // Build a dedicated presentation sheet from the current active sheet layout.
            var presentationSheet = reusableSheet ?? drawingDocument.ActiveSheet.CopyTo(drawingDocument);
            // Unless a reusable sheet is passed, the active sheet is copied; either way it is
            // renamed before its contents are cleared.
            presentationSheet.Name = GetUniqueSheetName(drawingDocument, drawingOptions.PresentationSheetName);

            // Start from a clean copy so only the render composition is present.
            for (var viewIndex = presentationSheet.DrawingViews.Count; viewIndex >= 1; viewIndex--)
            {
                // Deletion runs from Count down to 1 because the collection is one-based and
                // removing an item shifts the ones after it.
                presentationSheet.DrawingViews[viewIndex].Delete();
            }

            for (var partsListIndex = presentationSheet.PartsLists.Count; partsListIndex >= 1; partsListIndex--)
            {
                presentationSheet.PartsLists[partsListIndex].Delete();
            }

            // Place first, then auto-fit from measured view extents.
            ActivateSheet(presentationSheet);

            var layoutBounds = GetLayoutBounds(presentationSheet);
            var presentationViewStyle = drawingOptions.PresentationViewShaded
                ? DrawingViewStyleEnum.kShadedDrawingViewStyle
                : DrawingViewStyleEnum.kHiddenLineRemovedDrawingViewStyle;

            // Scale 1.0 makes the measured width and height the basis for the fit ratio computed
            // next.
            var isoView = AddPresentationIsoView(
                presentationSheet,
                presentationDocument,
                m_host.InventorApp.TransientGeometry.CreatePoint2d(layoutBounds.Left, layoutBounds.Top),
                1.0,
                presentationViewStyle);
            var isoMetrics = new ViewMetrics(isoView.Width, isoView.Height);

            // The margin is LayoutMarginFactor times the shorter side of the layout.
            var margin = System.Math.Min(layoutBounds.Width, layoutBounds.Height) * LayoutMarginFactor;

            var presentationScale = CalculatePresentationSheetScale(
                GetUsableHorizontalSpace(presentationSheet, layoutBounds),
                layoutBounds,
                isoMetrics,
                margin);
            isoView.Scale = presentationScale;

            if (drawingOptions.PresentationPartsList)
            {
                // The parts list is added before the final centring, while the view still sits at
                // its measuring position.
                TryPlacePartsListSafely(
                    presentationSheet,
                    (_Document)presentationDocument,
                    isoView,
                    $"presentation sheet '{presentationSheet.Name}'");
            }

            // With a parts list the centre X is Left plus the width times
            // PresentationPartsListCenterXFactor instead of the middle of the layout.
            var centerX = drawingOptions.PresentationPartsList
                ? layoutBounds.Left + layoutBounds.Width * PresentationPartsListCenterXFactor
                : layoutBounds.Left + layoutBounds.Width / 2.0;
            var centerY = layoutBounds.Bottom + layoutBounds.Height / 2.0;
            isoView.Center = m_host.InventorApp.TransientGeometry.CreatePoint2d(centerX, centerY);
        }
        finally
        {
            // Close(true) closes the presentation document without saving it, after the view on
            // the sheet has been created.
            presentationDocument.Close(true);
        }
    }

    /// <summary>
    /// Returns the trimmed preferred name, or the first free variant with a counter starting at 2:
    /// if 'Render' and 'Render (2)' exist, 'Render (3)' is returned. Matching is case-insensitive,
    /// so 'render' also counts as taken.
    /// </summary>
    private static string GetUniqueSheetName(DrawingDocument drawingDocument, string preferredName)
    {
        ArgumentNullException.ThrowIfNull(drawingDocument, nameof(drawingDocument));
        ArgumentException.ThrowIfNullOrWhiteSpace(preferredName, nameof(preferredName));

        var baseName = preferredName.Trim();
        var candidate = baseName;
        var sequence = 2;

        while (SheetNameExists(drawingDocument, candidate))
        {
            candidate = $"{baseName} ({sequence})";
            sequence++;
        }

        return candidate;
    }

    private static bool SheetNameExists(DrawingDocument drawingDocument, string sheetName)
    {
        ArgumentNullException.ThrowIfNull(drawingDocument, nameof(drawingDocument));
        ArgumentException.ThrowIfNullOrWhiteSpace(sheetName, nameof(sheetName));

        foreach (Sheet sheet in drawingDocument.Sheets)
        {
            if (string.Equals(sheet.Name, sheetName, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Fits the one presentation view into the usable width and the full layout height less two
    /// margins, with the same floors, reduction factor, 1.0 fallback and clamp as the other scale
    /// helpers; no half-height strip is reserved.
    /// </summary>
    private static double CalculatePresentationSheetScale(
        double usableHorizontalSpace,
        LayoutBounds layoutBounds,
        ViewMetrics viewMetrics,
        double margin)
    {
        var usableWidth = System.Math.Max(usableHorizontalSpace - 2.0 * margin, layoutBounds.Width * 0.5);
        var usableHeight = System.Math.Max(layoutBounds.Height - 2.0 * margin, layoutBounds.Height * 0.5);

        if (viewMetrics.Width <= 0.0 || viewMetrics.Height <= 0.0)
        {
            return DefaultScale;
        }

        var fitToUsableSpaceScale =
            System.Math.Min(usableWidth / viewMetrics.Width, usableHeight / viewMetrics.Height)
            * LayoutScaleReductionFactor;
        if (double.IsNaN(fitToUsableSpaceScale) || double.IsInfinity(fitToUsableSpaceScale) || fitToUsableSpaceScale <= 0.0)
        {
            return DefaultScale;
        }

        return System.Math.Clamp(fitToUsableSpaceScale, MinimumScale, MaximumScale);
    }

    /// <summary>
    /// Forwards to the full overload with an empty model view name.
    /// </summary>
    private DrawingView AddIsoView(
        Sheet                sheet,
        _Document            modelDocument,
        Point2d              centerPoint,
        double               scale,
        DrawingViewStyleEnum viewStyle)
    {
        return AddIsoView(sheet, modelDocument, centerPoint, scale, viewStyle, string.Empty);
    }

    /// <summary>
    /// Adds a base view in the top-right isometric orientation at the given centre, scale and
    /// style, passing the model view name straight to AddBaseView.
    /// </summary>
    private DrawingView AddIsoView(
        Sheet                sheet,
        _Document            modelDocument,
        Point2d              centerPoint,
        double               scale,
        DrawingViewStyleEnum viewStyle,
        string               modelViewName)
    {
        ArgumentNullException.ThrowIfNull(sheet, nameof(sheet));
        ArgumentNullException.ThrowIfNull(modelDocument, nameof(modelDocument));
        ArgumentNullException.ThrowIfNull(centerPoint, nameof(centerPoint));

        return sheet.DrawingViews.AddBaseView(
            modelDocument,
            centerPoint,
            scale,
            ViewOrientationTypeEnum.kIsoTopRightViewOrientation,
            viewStyle,
            modelViewName,
            Type.Missing,
            Type.Missing);
    }

    /// <summary>
    /// Tries each exploded view name in turn and returns the first view created, silently skipping
    /// failures of the three caught types. When none works, one last attempt passes an empty name;
    /// only an ArgumentException from it is wrapped, while COM and invalid-operation failures
    /// propagate unchanged.
    /// </summary>
    private DrawingView AddPresentationIsoView(
        Sheet                sheet,
        PresentationDocument presentationDocument,
        Point2d              centerPoint,
        double               scale,
        DrawingViewStyleEnum viewStyle)
    {
        ArgumentNullException.ThrowIfNull(sheet, nameof(sheet));
        ArgumentNullException.ThrowIfNull(presentationDocument, nameof(presentationDocument));
        ArgumentNullException.ThrowIfNull(centerPoint, nameof(centerPoint));

        foreach (var viewName in GetPresentationViewNames(presentationDocument))
        {
            try
            {
                return AddIsoView(sheet, (_Document)presentationDocument, centerPoint, scale, viewStyle, viewName);
            }
            catch (ArgumentException)
            {
            }
            catch (InvalidOperationException)
            {
            }
            catch (COMException)
            {
            }
        }

        try
        {
            return AddIsoView(sheet, (_Document)presentationDocument, centerPoint, scale, viewStyle, string.Empty);
        }
        catch (ArgumentException exception)
        {
            throw new InvalidOperationException("Could not add presentation ISO view.", exception);
        }
    }

    /// <summary>
    /// Collects the active exploded view's name and every named exploded view, skipping blank
    /// names. The set ignores case, so names that differ only in case appear once and the active
    /// view is not repeated.
    /// </summary>
    private static IEnumerable<string> GetPresentationViewNames(PresentationDocument presentationDocument)
    {
        ArgumentNullException.ThrowIfNull(presentationDocument, nameof(presentationDocument));

        var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        var activeExplodedView = presentationDocument.ActiveExplodedView;
        if (!string.IsNullOrWhiteSpace(activeExplodedView?.Name))
        {
            names.Add(activeExplodedView.Name);
        }

        var explodedViews = presentationDocument.PresentationExplodedViews;
        // A missing collection still yields the active view's name when there is one.
        if (explodedViews is null)
        {
            return names;
        }

        // The exploded-view collection is indexed from 1 to Count.
        for (var index = 1; index <= explodedViews.Count; index++)
        {
            var candidateName = explodedViews[index]?.Name;
            if (!string.IsNullOrWhiteSpace(candidateName))
            {
                names.Add(candidateName);
            }
        }

        return names;
    }

    // ------------------------------------------------------------------
    // helpers
    // ------------------------------------------------------------------

    private static bool TryGetModelExtent(_Document modelDocument, out double modelExtent)
    {
        // modelExtent starts at zero so it is set on every false return.
        modelExtent = 0.0;
        // Only parts and assemblies supply a range box here; any other document type returns
        // false.
        var boundingBox = modelDocument switch
        {
            PartDocument part => part.ComponentDefinition?.RangeBox,
            AssemblyDocument asm => asm.ComponentDefinition?.RangeBox,
            _ => null
        };

        if (boundingBox is null)
        {
            return false;
        }

        var extentX = System.Math.Abs(boundingBox.MaxPoint.X - boundingBox.MinPoint.X);
        var extentY = System.Math.Abs(boundingBox.MaxPoint.Y - boundingBox.MinPoint.Y);
        var extentZ = System.Math.Abs(boundingBox.MaxPoint.Z - boundingBox.MinPoint.Z);
        // The extent is the longest side of the box: a 100 by 40 by 10 box gives 100.
        modelExtent = System.Math.Max(extentX, System.Math.Max(extentY, extentZ));
        // A box of zero size on every axis returns false.
        return modelExtent > 0.0;
    }
}
