/*
 * Places overall horizontal and vertical extent dimensions on drawing views and builds balloon
 * attach intents on drawing curves. For an ordinary view, geometry intents are collected in two
 * passes: first a bounding box over the non-tangent curves, then a check for curves that reach the
 * outer 2% of that box. The view's offset from its parent decides which directions get a
 * dimension, and the intents go to the horizontal and vertical placers. Each placer sorts the
 * intents along its axis and tries at most eight outer pairs spanning at least 95% of the full
 * width. It stops at the first linear dimension the drawing accepts. Broken views take a separate
 * path that works one model axis at a time from the referenced model box projected onto the sheet.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

using Inventor;


using PropertyTools.Modules;

namespace DrawingModule
{
    public sealed partial class DrawingModule : IPropertyToolsModule, IDisposable
    {
        /// <summary>
        /// Builds a geometry intent on the <see cref="Inventor.DrawingCurve"/> that owns
        /// the segment. Full circles and ellipses use the circular left‑point intent;
        /// all other curves attach at the midpoint of the segment.
        /// </summary>
        private static GeometryIntent GetBalloonAttachIntent(DrawingCurveSegment segment)
        {
            // A null segment yields a null intent here, while GetSegmentMidPoint throws on null.
            if (segment == null)
                return null;

            // The parent chain runs from the segment to its DrawingCurve, then to the DrawingView,
            // then to the Sheet, which is where intents are created.
            Sheet sheet = segment.Parent.Parent.Parent;

            // Closed curves attach at their fixed left cardinal point instead of a computed
            // midpoint.
            if (segment.GeometryType == Curve2dTypeEnum.kCircleCurve2d ||
                segment.GeometryType == Curve2dTypeEnum.kEllipseFullCurve2d)
                return sheet.CreateGeometryIntent(segment.Parent, PointIntentEnum.kCircularLeftPointIntent);

            // For arcs, lines, B‑splines: attach at midpoint of the segment.
            var midPoint = GetSegmentMidPoint(segment);
            // The intent is anchored on the whole DrawingCurve (segment.Parent) at the given
            // point, not on the segment object itself.
            return sheet.CreateGeometryIntent(segment.Parent, midPoint);
        }

        /// <summary>
        /// Returns the point halfway along the segment by arc length, not by parameter. It measures
        /// the length between the parameter extents, turns half that length back into a parameter,
        /// and evaluates the point there, so uneven parameterisations such as splines still give
        /// the true middle.
        /// </summary>
        private static Point2d GetSegmentMidPoint(DrawingCurveSegment segment)
        {
            // Here a null segment is a caller error and throws.
            if (segment == null) throw new ArgumentNullException(nameof(segment));

            Curve2dEvaluator evaluator = ((dynamic)segment.Geometry).Evaluator;
            double startParam, endParam;
            double length;
            // The evaluator's parameter and point calls work on arrays: one parameter in gives one
            // 2D point out, stored as X then Y.
            double[] midParam = new double[1];
            double[] point = new double[2];

            evaluator.GetParamExtents(out startParam, out endParam);
            evaluator.GetLengthAtParam(startParam, endParam, out length);
            // Example: with extents 0..1 and a length of 10, this asks for the parameter lying 5
            // length units from the start.
            evaluator.GetParamAtLength(startParam, length / 2.0, out midParam[0]);
            double[] midParamArr = midParam;
            // GetPointAtParam takes both arrays by ref and fills point with the X and Y of the
            // evaluated position.
            evaluator.GetPointAtParam(ref midParamArr, ref point);

            Sheet sheet = segment.Parent.Parent.Parent;
            // The chain from Sheet to its document to the application reaches the
            // TransientGeometry factory used for the result point.
            return sheet.Parent.Parent.TransientGeometry.CreatePoint2d(point[0], point[1]);
        }

        /// <summary>
        /// Attempts to add a horizontal and/or vertical outer dimension for a drawing view.
        /// Logs and skips when fewer than two geometry intents are found.
        /// </summary>
        private void TryAddOuterDimensions(DrawingView drawingView, int? precisionOverride = null)
        {
            if (drawingView == null) throw new System.ArgumentNullException(nameof(drawingView));

            // Intents come only from curves near the outer edges of the view's curves, so pairs of
            // them span nearly the whole view.
            var intents = CollectOuterDimensionIntents(drawingView);
            // A linear dimension needs two intents, so with zero or one intent both directions are
            // skipped.
            if (intents.Count < 2)
            {
                m_host.Log(
                    "Extent Dimension skipped for view '" + drawingView.Name +
                    "' because fewer than two intents were found.");
                return;
            }

            // Profile base views get both directions. Every other view follows the parent-offset
            // rule in the Should… methods.
            bool isProfileBaseView = IsProfileBaseView(drawingView);
            if (isProfileBaseView || ShouldAddHorizontalOuterDimension(drawingView))
                TryAddHorizontalOuterDimension(drawingView, intents, precisionOverride);

            if (isProfileBaseView || ShouldAddVerticalOuterDimension(drawingView))
                TryAddVerticalOuterDimension(drawingView, intents, precisionOverride);
        }

        /// <summary>
        /// Broken orthographic extent: uses the referenced model's box, projected onto the
        /// sheet, so each model axis that shows on the sheet gets an extent dimension.
        /// A line‑to‑line dimension is tried first, a point extent dimension as fallback.
        /// </summary>
        private bool TryAddBrokenOrthographicExtentDimensions(DrawingView drawingView, int? precisionOverride)
        {
            if (drawingView == null) throw new ArgumentNullException(nameof(drawingView));
            Box modelBox;
            // The model box gives the extent along each model axis independently of the sheet
            // geometry of the broken view.
            if (!TryGetReferencedModelBox(drawingView, out modelBox))
            {
                m_host.Log(
                    "Extent Dimension skipped for broken view '" + drawingView.Name + "': referenced model data unavailable.");
                return false;
            }

            // The placement calls below choose their edges from this list, so at least two are
            // needed for any pair.
            var isoEdges = CollectIsoEdges(drawingView);
            if (isoEdges.Count < 2)
            {
                m_host.Log(
                        "Extent Dimension skipped for broken view '" + drawingView.Name +
                        "': fewer than two projected line edges.");
                return false;
            }

            // The same parent-offset rule used for unbroken views decides which sheet directions
            // are allowed.
            bool addHorizontal = ShouldAddHorizontalOuterDimension(drawingView);
            bool addVertical = ShouldAddVerticalOuterDimension(drawingView);

            var corners = ComputeProjectedCorners(drawingView, modelBox);
            int pairsCreated = 0;

            // k walks the three model axes, and each axis can yield at most one dimension.
            for (int k = 0; k < 3; k++)
            {
                double dist = Extent(modelBox, k);
                // An axis whose extent is below 1e-9 has no length to dimension.
                if (dist < 1e-9)
                    continue;

                Point2d d = ProjectedAxisDir(drawingView, k);
                // A projected direction of near-zero length gives no visible extent on the sheet,
                // so the axis is skipped.
                if (Math.Sqrt(d.X * d.X + d.Y * d.Y) < 1e-6)
                    continue;

                // The axis is dimensioned horizontally only when it runs more across than up the
                // sheet. Example: d = (0.7, 0.7) gives a tie, so useX is false and the axis counts
                // as vertical.
                bool useX = Math.Abs(d.X) > Math.Abs(d.Y);
                if ((useX && !addHorizontal) || (!useX && !addVertical))
                    continue;

                // Line-to-line is tried first. On success the point-extent fallback is skipped for
                // this axis.
                if (AddAxisLineToLine(drawingView, modelBox, isoEdges, k, dist, precisionOverride, d, 0, corners, true))
                {
                    pairsCreated++;
                    continue;
                }

                if (TryAddBrokenOrthoPointExtentDimension(
                    drawingView, modelBox, isoEdges, k, dist, precisionOverride, d))
                    pairsCreated++;
            }

            // This log line appears only when all three axes were skipped or failed.
            if (pairsCreated == 0)
                m_host.Log(
                    "Broken orthographic extent produced no validated dimension for view '" + drawingView.Name + "'.");

            return pairsCreated > 0;
        }

        /// <summary>
        /// A base view (it has no ParentView) whose name starts with "Pos " belongs to the
        /// profile series; such views get both their width and depth dimensions.
        /// </summary>
        private static bool IsProfileBaseView(DrawingView drawingView)
        {
            if (drawingView == null) throw new System.ArgumentNullException(nameof(drawingView));
            // The match is case-insensitive and needs the trailing space, so "POS 1" matches but
            // "Position" does not.
            return drawingView.ParentView == null &&
                   drawingView.Name.StartsWith("Pos ", System.StringComparison.OrdinalIgnoreCase);
        }

        private static bool ShouldAddHorizontalOuterDimension(DrawingView drawingView)
        {
            if (drawingView == null) throw new System.ArgumentNullException(nameof(drawingView));
            // A base view gets both directions. A projected view gets a horizontal dimension only
            // when it sits beside its parent.
            return drawingView.ParentView == null || IsHorizontalProjectedView(drawingView);
        }

        private static bool ShouldAddVerticalOuterDimension(DrawingView drawingView)
        {
            if (drawingView == null) throw new System.ArgumentNullException(nameof(drawingView));
            // This is the complement of the horizontal rule, so a projected view gets exactly one
            // of the two directions.
            return drawingView.ParentView == null || !IsHorizontalProjectedView(drawingView);
        }

        private static bool IsHorizontalProjectedView(DrawingView drawingView)
        {
            if (drawingView == null) throw new System.ArgumentNullException(nameof(drawingView));

            DrawingView parentView = drawingView.ParentView as DrawingView;
            // A missing parent, or one that is not a DrawingView, counts as not horizontal, which
            // leaves only a vertical dimension.
            if (parentView == null)
                return false;

            double dx = Math.Abs(drawingView.Position.X - parentView.Position.X);
            double dy = Math.Abs(drawingView.Position.Y - parentView.Position.Y);
            // Example: a parent at (10, 4) and a child at (30, 5) give dx = 20 and dy = 1, so the
            // child is horizontal. A tie also counts as horizontal.
            return dx >= dy;
        }

        private void TryAddHorizontalOuterDimension(
            DrawingView drawingView,
            IReadOnlyList<GeometryIntent> intents,
            int? precisionOverride = null)
        {
            if (drawingView == null) throw new System.ArgumentNullException(nameof(drawingView));
            if (intents == null) throw new System.ArgumentNullException(nameof(intents));

            // Intents without a sheet point can't be ordered or placed, so they are dropped.
            // Sorting by X puts the leftmost intent first and the rightmost last.
            var orderedIntents = intents
                    .Where(i => i.PointOnSheet != null)
                .OrderBy(i => i.PointOnSheet.X)
                .ToList();

            if (orderedIntents.Count < 2)
                return;

            const int negativeStepCount = 0;
            const int positiveStepCount = 7;
            // These constants allow at most eight pairs to be tried.
            const int maxAttempts = negativeStepCount + positiveStepCount + 1;

            int attempt = 0;
            bool brokenView = drawingView.BreakOperations.Count > 0;
            // span is the full left-to-right width of the intents and is the reference for the 95%
            // rule below.
            double span = orderedIntents[orderedIntents.Count - 1].PointOnSheet.X - orderedIntents[0].PointOnSheet.X;
            m_host.Log($"Extent dim for '{drawingView.Name}': intent span={span:F2}, view center X={drawingView.Position.X:F2}, view width={drawingView.Width:F2}. Broken={brokenView} ({drawingView.BreakOperations.Count} op(s)), candidates={orderedIntents.Count}.");
            // Pairs are tried from the outside in. i walks right from the leftmost intent and j
            // walks left from the rightmost, so the widest pair comes first.
            for (int i = 0; i < orderedIntents.Count - 1 && attempt < maxAttempts; i++)
            {
                for (int j = orderedIntents.Count - 1; j > i && attempt < maxAttempts; j--)
                {
                    double candidateSpan = orderedIntents[j].PointOnSheet.X - orderedIntents[i].PointOnSheet.X;
                    // For a fixed i, candidateSpan only shrinks as j moves inward, so once a pair
                    // is too short the rest are too. Example: a span of 100 and a pair of 94 gives
                    // 0.94 < 0.95, which ends the inner loop. The rule is skipped when span is 0.
                    if (span > 0 && candidateSpan / span < 0.95)
                        break;

                    // Broken views centre the text on the view's Center. Other views centre it on
                    // the pair's own midpoint. In both cases the text sits one sheet unit above
                    // the view's top edge.
                    double candidateMidX = brokenView ? drawingView.Center.X : orderedIntents[i].PointOnSheet.X + candidateSpan / 2.0;
                    double textCenterY = brokenView
                        ? drawingView.Center.Y + drawingView.Height / 2.0 + OuterDimensionOffset
                        : drawingView.Position.Y + drawingView.Height / 2.0 + OuterDimensionOffset;
                    var textPoint = m_host.InventorApp.TransientGeometry.CreatePoint2d(candidateMidX, textCenterY);

                    // attempt counts every pair tried, including failed ones, and caps the search
                    // across both loops.
                    attempt++;

                    try
                    {
                        if (brokenView)
                        {
                            // Any failure of this update is swallowed, so the attempt still goes
                            // on to AddLinear.
                            try { ((DrawingDocument)drawingView.Parent.Parent).Update(); } catch { }
                        }

                        var dim = drawingView.Parent.DrawingDimensions.GeneralDimensions.AddLinear(
                            textPoint,
                            orderedIntents[i],
                            orderedIntents[j],
                            DimensionTypeEnum.kHorizontalDimensionType);

                        if (brokenView)
                        {
                            // The break symbol is best-effort: a COM failure here leaves the new
                            // dimension in place.
                            try { dim.Style.ShowBreakSymbol = true; }
                            catch (COMException) { }
                        }

                        ApplyDimensionPrecisionOverride(dim, precisionOverride);

                        // A failing update neither removes the dimension nor counts as a failed
                        // attempt.
                        try { ((DrawingDocument)drawingView.Parent.Parent).Update(); }
                        catch { }

                        m_host.Log($"Horizontal outer dimension created for view '{drawingView.Name}' (attempt {attempt}).");
                        // The first accepted pair ends the method, so each call adds at most one
                        // horizontal dimension.
                        return;
                    }
                    catch (InvalidOperationException ex)
                    {
                        // Only InvalidOperationException and COMException count as failed attempts
                        // and move on to the next pair. Any other exception leaves the method.
                        m_host.Log($"Horizontal outer dimension attempt {attempt} failed for view '{drawingView.Name}'.", ex);
                    }
                    catch (COMException ex)
                    {
                        m_host.Log($"Horizontal outer dimension attempt {attempt} failed for view '{drawingView.Name}'.", ex);
                    }
                }
            }

            // This line is reached when every pair within the cap failed or fell under the 95%
            // rule.
            m_host.Log($"Horizontal outer dimension could not be placed for view '{drawingView.Name}' after {attempt} attempt(s).");
        }

        private void TryAddVerticalOuterDimension(
            DrawingView drawingView,
            IReadOnlyList<GeometryIntent> intents,
            int? precisionOverride = null)
        {
            if (drawingView == null) throw new System.ArgumentNullException(nameof(drawingView));
            if (intents == null) throw new System.ArgumentNullException(nameof(intents));

            // Sorting by Y puts the lowest intent first and the highest last.
            var orderedIntents = intents
                    .Where(i => i.PointOnSheet != null)
                .OrderBy(i => i.PointOnSheet.Y)
                .ToList();

            if (orderedIntents.Count < 2)
                return;

            // This is the same eight-attempt cap as the horizontal placer.
            const int maxAttempts = 8;
            int attempt = 0;

            double span = orderedIntents[orderedIntents.Count - 1].PointOnSheet.Y - orderedIntents[0].PointOnSheet.Y;
            bool broken = drawingView.BreakOperations.Count > 0;
            m_host.Log($"Extent dim (vertical) for '{drawingView.Name}': intent span={span:F2}, broken={broken}.");
            for (int i = 0; i < orderedIntents.Count - 1 && attempt < maxAttempts; i++)
            {
                for (int j = orderedIntents.Count - 1; j > i && attempt < maxAttempts; j--)
                {
                    double candidateSpan = orderedIntents[j].PointOnSheet.Y - orderedIntents[i].PointOnSheet.Y;
                    if (span > 0 && candidateSpan / span < 0.95)
                        break;

                    // The text's Y is always the pair's midpoint, even for broken views.
                    double candidateMidY = orderedIntents[i].PointOnSheet.Y + candidateSpan / 2.0;
                    // The text sits one sheet unit left of the view's left edge. Broken views
                    // measure that edge from Center, other views from Position.
                    double textCenterX = broken
                        ? drawingView.Center.X - drawingView.Width / 2.0 - OuterDimensionOffset
                        : drawingView.Position.X - drawingView.Width / 2.0 - OuterDimensionOffset;
                    var textPoint = m_host.InventorApp.TransientGeometry.CreatePoint2d(
                        textCenterX,
                        candidateMidY);

                    attempt++;

                    try
                    {
                        var dim = drawingView.Parent.DrawingDimensions.GeneralDimensions.AddLinear(
                            textPoint,
                            orderedIntents[i],
                            orderedIntents[j],
                            DimensionTypeEnum.kVerticalDimensionType);

                        if (broken)
                        {
                            try { dim.Style.ShowBreakSymbol = true; }
                            catch (COMException) { }
                        }

                        ApplyDimensionPrecisionOverride(dim, precisionOverride);

                        try { ((DrawingDocument)drawingView.Parent.Parent).Update(); }
                        catch { }

                        m_host.Log($"Vertical outer dimension created for view '{drawingView.Name}' (attempt {attempt}).");
                        return;
                    }
                    catch (InvalidOperationException ex)
                    {
                        // As with the horizontal placer, only these two exception types let the
                        // search continue.
                        m_host.Log($"Vertical outer dimension attempt {attempt} failed for view '{drawingView.Name}'.", ex);
                    }
                    catch (COMException ex)
                    {
                        m_host.Log($"Vertical outer dimension attempt {attempt} failed for view '{drawingView.Name}'.", ex);
                    }
                }
            }

            m_host.Log($"Vertical outer dimension could not be placed for view '{drawingView.Name}' after {attempt} attempt(s).");
        }

        /// <summary>
        /// Returns intents on the curves that reach the outer 2% band of the view's curve bounding
        /// box. The list is empty when no segment endpoint could be read.
        /// </summary>
        private List<GeometryIntent> CollectOuterDimensionIntents(DrawingView drawingView)
        {
            if (drawingView == null)
                throw new System.ArgumentNullException(nameof(drawingView));

            // ── Pass 1: sheet bounding box over all non‑tangent curves ──────────────
            double minX = double.PositiveInfinity, maxX = double.NegativeInfinity;
            double minY = double.PositiveInfinity, maxY = double.NegativeInfinity;

            foreach (DrawingCurve curve in drawingView.get_DrawingCurves(Type.Missing))
            {
                // Tangent edges are excluded here and again in pass 2, so they never add bounds or
                // intents.
                if (curve.EdgeType == DrawingEdgeTypeEnum.kTangentEdge) continue;

                try
                {
                    // If reading the segments throws, the curve keeps any bounds its earlier
                    // segments added and the loop moves on.
                    foreach (DrawingCurveSegment seg in curve.Segments)
                    {
                        if (seg.StartPoint != null) ExpandBounds(seg.StartPoint.X, seg.StartPoint.Y, ref minX, ref maxX, ref minY, ref maxY);
                        if (seg.EndPoint   != null)  ExpandBounds(seg.EndPoint.X,   seg.EndPoint.Y,   ref minX, ref maxX, ref minY, ref maxY);
                    }
                }
                catch { }

                // Arcs, full circles/ellipses, splines and other curves that are not
                // straight lines can reach beyond their segment endpoints, so
                // their sampled coordinates are scanned as well.
                var ct = curve.ProjectedCurveType;
                if (ct != Curve2dTypeEnum.kLineCurve2d &&
                    ct != Curve2dTypeEnum.kLineSegmentCurve2d)
                {
                    ScanCurveCoordinates(curve, ref minX, ref maxX, ref minY, ref maxY);
                }
            }

            // An infinite minX means no point was found. The empty list makes the caller log a
            // skip.
            if (double.IsInfinity(minX))
                return new List<GeometryIntent>();

            // The clamp keeps the thresholds positive when all points share one X or Y.
            double rangeX  = Math.Max(maxX - minX, 1e-9);
            double rangeY  = Math.Max(maxY - minY, 1e-9);
            // Example: curves spanning X = 10..210 give rangeX = 200 and thrX = 4, so the X zone
            // is X ≤ 14 or X ≥ 206.
            double thrX    = rangeX * 0.02;   // 2 % of the curves' width
            double thrY    = rangeY * 0.02;   // 2 % of the curves' height

            // ── Pass 2: classify each non‑tangent curve ──────────────────────────────
            var intents = new List<GeometryIntent>();

            foreach (DrawingCurve curve in drawingView.get_DrawingCurves(Type.Missing))
            {
                if (curve.EdgeType == DrawingEdgeTypeEnum.kTangentEdge) continue;

                // Check whether any segment endpoint falls within a zone.
                bool inXZone = false;
                bool inYZone = false;
                try
                {
                    foreach (DrawingCurveSegment seg in curve.Segments)
                    {
                        // The null-conditional reads leave a coordinate null when its endpoint is
                        // missing, and a null coordinate never marks a zone.
                        double? ex = seg.StartPoint?.X, ey = seg.StartPoint?.Y;
                        double? ex2 = seg.EndPoint?.X,  ey2 = seg.EndPoint?.Y;

                        if ((ex  != null && (ex .Value <= minX + thrX || ex .Value >= maxX - thrX)) ||
                            (ex2 != null && (ex2.Value <= minX + thrX || ex2.Value >= maxX - thrX)))
                            inXZone = true;

                        if ((ey  != null && (ey .Value <= minY + thrY || ey .Value >= maxY - thrY)) ||
                            (ey2 != null && (ey2.Value <= minY + thrY || ey2.Value >= maxY - thrY)))
                            inYZone = true;

                        // Once both zones are hit, the remaining segments can't change the result.
                        if (inXZone && inYZone) break;
                    }
                }
                catch { }

                // Curves other than straight lines may reach a zone between their
                // endpoints, so their sampled coordinates are checked as well.
                if (!inXZone || !inYZone)
                {
                    // Straight lines are fully described by their endpoints, so only other curve
                    // types are sampled.
                    var ptype = curve.ProjectedCurveType;
                    if (ptype != Curve2dTypeEnum.kLineCurve2d && ptype != Curve2dTypeEnum.kLineSegmentCurve2d)
                        CheckSampledCurveInZone(curve, minX, maxX, minY, maxY, thrX, thrY, ref inXZone, ref inYZone);
                }

                // Curves away from all four edges add no intents.
                if (!inXZone && !inYZone) continue;

                switch (curve.ProjectedCurveType)
                {
                    case Curve2dTypeEnum.kCircleCurve2d:
                    case Curve2dTypeEnum.kEllipseFullCurve2d:
                        // Add only the extreme cardinal pairs that fall inside a zone.
                        if (inXZone)
                        {
                            AddIntent(intents, drawingView.Parent, curve,
                                      PointIntentEnum.kCircularLeftPointIntent,  false);
                            AddIntent(intents, drawingView.Parent, curve,
                                      PointIntentEnum.kCircularRightPointIntent, false);
                        }
                        if (inYZone)
                        {
                            AddIntent(intents, drawingView.Parent, curve,
                                      PointIntentEnum.kCircularTopPointIntent,    false);
                            AddIntent(intents, drawingView.Parent, curve,
                                      PointIntentEnum.kCircularBottomPointIntent, false);
                        }
                        break;

                    case Curve2dTypeEnum.kCircularArcCurve2d:
                    case Curve2dTypeEnum.kEllipticalArcCurve2d:
                        // Arcs add whatever extreme intents AddArcExtremeIntents yields for the
                        // zones they touch, plus both endpoints regardless of which zone was hit.
                        AddArcExtremeIntents(
                            intents, drawingView.Parent, curve, inXZone, inYZone,
                            minX, maxX, minY, maxY);
                        AddIntent(intents, drawingView.Parent, curve,
                                  PointIntentEnum.kStartPointIntent, false);
                        AddIntent(intents, drawingView.Parent, curve,
                                  PointIntentEnum.kEndPointIntent,   false);
                        break;

                    case Curve2dTypeEnum.kLineCurve2d:
                    case Curve2dTypeEnum.kLineSegmentCurve2d:
                    default:
                        // Straight lines and all other curves: add their extreme endpoint intents.
                        AddSplineExtremeEndpointIntents(
                            intents, drawingView.Parent, curve, inXZone, inYZone,
                            minX, maxX, thrX, minY, maxY, thrY);
                        break;
                }
            }

            // The list may mix intents from many curves in any order, so callers sort it by sheet
            // coordinate.
            return intents;
        }

        /// <summary>Expands a running bounding box to include the point (x, y).</summary>
        private static void ExpandBounds(
            double x, double y,
            ref double minX, ref double maxX,
            ref double minY, ref double maxY)
        {
            // Because the bounds start at +∞ and −∞, the first point sets both min and max on each
            // axis.
            if (x < minX) minX = x;
            if (x > maxX) maxX = x;
            if (y < minY) minY = y;
            if (y > maxY) maxY = y;
        }
    }
}
