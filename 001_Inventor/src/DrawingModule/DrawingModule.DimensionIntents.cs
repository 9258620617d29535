/*
 * Picks the sheet points that drawing dimensions anchor to, and places overall-size dimensions on
 * isometric or angled views. For a curve that reaches the view's outer bounds,
 * AddArcExtremeIntents samples the curve, sharpens each extreme with RefineExtremeParam and turns
 * it into a GeometryIntent through TryAddQuadrantIntent, falling back to
 * AddMidpointIntentFallback; splines go through AddSplineExtremeEndpointIntents and AddIntent
 * instead. ScanCurveCoordinates and CheckSampledCurveInZone compute the same kind of bounds and
 * touch flags that those methods take as arguments. Views whose camera isn't a standard
 * orthographic orientation go through TryAddIsoAxisExtentDimensions, which measures each model
 * axis between edges lying on the two faces of the model range box. Intents are appended to a list
 * the caller owns, and most failures are logged through m_host rather than thrown.
 */
#nullable enable

using System;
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
        /// Adds up to four intents, one for each global extreme (min/max X, min/max Y) that this
        /// curve reaches within 2% of the view's span. The touch flags gate whole axes, and each
        /// side is then checked on its own, so a curve that reaches only the right edge adds only a
        /// maxX intent.
        /// </summary>
        private void AddArcExtremeIntents(
            System.Collections.Generic.List<GeometryIntent> intents,
            Sheet sheet,
            DrawingCurve curve,
            bool touchesX,
            bool touchesY,
            double globalMinX, double globalMaxX,
            double globalMinY, double globalMaxY)
        {
            // Per-axis quadrant intents. We try multiple Inventor PointIntentEnum
            // orderings for each axis because CreateGeometryIntent silently fails
            // for some (PointIntentEnum, curve-vertex-direction) combinations
            // depending on the drawing's orientation.
            PointIntentEnum[] XIntents(bool minSide)
                => minSide
                    ? [PointIntentEnum.kCircularLeftPointIntent, PointIntentEnum.kCircularRightPointIntent]
                    : [PointIntentEnum.kCircularRightPointIntent, PointIntentEnum.kCircularLeftPointIntent];
            // Mirrors XIntents for the vertical axis: the quadrant on the requested side is tried
            // first and the opposite one is kept as a backup. A wrong quadrant does no harm,
            // because TryAddQuadrantIntent only accepts a point that lands on the target
            // coordinate.
            PointIntentEnum[] YIntents(bool minSide)
                => minSide
                    ? [PointIntentEnum.kCircularBottomPointIntent, PointIntentEnum.kCircularTopPointIntent]
                    : [PointIntentEnum.kCircularTopPointIntent, PointIntentEnum.kCircularBottomPointIntent];

            try
            {
                // The evaluator is read once and reused for every sample and for the refinement,
                // so all parameters below live in the same parameter space.
                Curve2dEvaluator evaluator = curve.Evaluator2D;
                evaluator.GetParamExtents(out double paramMin, out double paramMax);
                // An empty or reversed parameter range gives no usable samples, so the curve adds
                // nothing.
                if (paramMax <= paramMin)
                {
                    return;
                }

                // Seed search across the parameter range.
                const int sampleCount = 64;
                // The arg values start at paramMin, but they only matter once a sample succeeds.
                // If every sample fails, the extremes stay infinite, every tolerance test below
                // fails, and nothing is added.
                double argMinX = paramMin, argMaxX = paramMin, argMinY = paramMin, argMaxY = paramMin;
                double extremeMinX = double.PositiveInfinity;
                double extremeMaxX = double.NegativeInfinity;
                double extremeMinY = double.PositiveInfinity;
                double extremeMaxY = double.NegativeInfinity;

                // The loop runs 65 times because both ends are included. For a range of 0 to π the
                // step is π/64, about 0.049, so a sharp extreme may lie up to half a step from its
                // seed.
                for (int step = 0; step <= sampleCount; step++)
                {
                    double t = paramMin + (paramMax - paramMin) * step / sampleCount;
                    // Fresh arrays are used for each sample because the evaluator writes through
                    // ref parameters.
                    double[] sample = new double[2];
                    double[] pars = [t];
                    // A parameter the evaluator rejects is skipped, and the remaining samples
                    // still count.
                    try { evaluator.GetPointAtParam(ref pars, ref sample); }
                    catch { continue; }

                    double x = sample[0], y = sample[1];
                    // The comparisons are strict, so on a tie the earliest parameter is kept as
                    // the seed.
                    if (x < extremeMinX) { extremeMinX = x; argMinX = t; }
                    if (x > extremeMaxX) { extremeMaxX = x; argMaxX = t; }
                    if (y < extremeMinY) { extremeMinY = y; argMinY = t; }
                    if (y > extremeMaxY) { extremeMaxY = y; argMaxY = t; }
                }

                // The tolerance is 2% of the global span, with a 1e-9 floor so a zero span still
                // gives a positive tolerance. Example: a global X of 10 to 110 gives dxTol = 2, so
                // a curve whose sampled minimum is 11.5 counts as touching minX.
                double dxTol = Math.Max(globalMaxX - globalMinX, 1e-9) * 0.02;
                double dyTol = Math.Max(globalMaxY - globalMinY, 1e-9) * 0.02;

                if (touchesX)
                {
                    // Only sides this curve actually reaches are dimensioned. The sampled extreme
                    // is compared to the global bound, not to the refined value.
                    if (Math.Abs(extremeMinX - globalMinX) <= dxTol)
                    {
                        // Refinement searches a window of 1/32 of the parameter range around the
                        // best sample, so the anchor lands on the true extreme rather than on the
                        // nearest of the 65 samples.
                        double refinedParam = RefineExtremeParam(evaluator, paramMin, paramMax, argMinX, axis: 0, findMin: true);
                        // The measured extreme, not the refined point, is the target that the
                        // created intent must match. If no quadrant intent matches, the point at
                        // the refined parameter is tried directly.
                        if (!TryAddQuadrantIntent(intents, sheet, curve, refinedParam, paramMin, paramMax, 0, extremeMinX, XIntents(true), dxTol))
                        {
                            AddMidpointIntentFallback(intents, sheet, curve, refinedParam, "minX");
                        }
                    }
                    if (Math.Abs(extremeMaxX - globalMaxX) <= dxTol)
                    {
                        double refinedParam = RefineExtremeParam(evaluator, paramMin, paramMax, argMaxX, axis: 0, findMin: false);
                        if (!TryAddQuadrantIntent(intents, sheet, curve, refinedParam, paramMin, paramMax, 0, extremeMaxX, XIntents(false), dxTol))
                        {
                            AddMidpointIntentFallback(intents, sheet, curve, refinedParam, "maxX");
                        }
                    }
                }

                if (touchesY)
                {
                    // The Y side repeats the X logic with axis 1, dyTol and the Top/Bottom
                    // quadrant orderings.
                    if (Math.Abs(extremeMinY - globalMinY) <= dyTol)
                    {
                        double refinedParam = RefineExtremeParam(evaluator, paramMin, paramMax, argMinY, axis: 1, findMin: true);
                        if (!TryAddQuadrantIntent(intents, sheet, curve, refinedParam, paramMin, paramMax, 1, extremeMinY, YIntents(true), dyTol))
                        {
                            AddMidpointIntentFallback(intents, sheet, curve, refinedParam, "minY");
                        }
                    }
                    if (Math.Abs(extremeMaxY - globalMaxY) <= dyTol)
                    {
                        double refinedParam = RefineExtremeParam(evaluator, paramMin, paramMax, argMaxY, axis: 1, findMin: false);
                        if (!TryAddQuadrantIntent(intents, sheet, curve, refinedParam, paramMin, paramMax, 1, extremeMaxY, YIntents(false), dyTol))
                        {
                            AddMidpointIntentFallback(intents, sheet, curve, refinedParam, "maxY");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Intents added before the failure stay in the list, so a curve can end up with
                // only some of its sides.
                m_host.Log($"AddArcExtremeIntents failed for curve in view '{curve.Parent?.Name}'.", ex);
            }
        }

        /// <summary>
        /// Returns true after adding exactly one intent whose sheet coordinate on the given axis
        /// lies within 2×tol of targetExtreme. Returns false without touching the list when no
        /// combination passes. The tMin and tMax parameters are not read here.
        /// </summary>
        private bool TryAddQuadrantIntent(
            System.Collections.Generic.List<GeometryIntent> intents,
            Sheet sheet,
            DrawingCurve curve,
            double refinedParam,
            double tMin, double tMax,
            int axis,
            double targetExtreme,
            PointIntentEnum[] quadrantIntents,
            double tol)
        {
            // Two-pronged approach:
            // 1. Find the segment whose parameter range contains refinedParam.
            // 2. Try creating the intent on the segment; if it fails, fall
            //    back to the segment's parent curve.
            // Some Inventor (PointIntentEnum, geometry) combos silently fail
            // for specific orientations; trying segment-then-curve widens
            // the success surface.
            Curve2dEvaluator evaluator = curve.Evaluator2D;

            // The segment whose chord midpoint maps nearest to refinedParam is the one tried
            // first. When no segment resolves, only the whole curve is tried.
            DrawingCurveSegment? segment = FindSegmentForParam(curve, evaluator, refinedParam);
            // The order is segment first, then its parent. With a one-segment curve this amounts
            // to trying the same edge twice through the two CreateGeometryIntent overloads.
            object[] geometryOrder = segment != null
                ? new object[] { segment, segment.Parent }
                : new object[] { curve };

            // The outer loop is geometry and the inner loop is quadrant order, so every quadrant
            // is tried on the segment before any is tried on the parent.
            foreach (object geometry in geometryOrder)
            {
                foreach (PointIntentEnum quadIntent in quadrantIntents)
                {
                    try
                    {
                        GeometryIntent candidate = geometry is DrawingCurveSegment seg
                            ? sheet.CreateGeometryIntent(seg, quadIntent)
                            : sheet.CreateGeometryIntent((DrawingCurve)geometry, quadIntent);
                        // A null intent or a missing sheet point is treated like a rejected
                        // combination.
                        if (candidate?.PointOnSheet == null)
                        {
                            continue;
                        }
                        double actual = axis == 0 ? candidate.PointOnSheet.X : candidate.PointOnSheet.Y;
                        // The check uses double the caller's tolerance. With tol = 2 and a target
                        // of 10, a candidate at X = 13.9 is accepted and one at 14.1 is not. This
                        // catches the cases where Inventor returns the opposite quadrant point.
                        if (Math.Abs(actual - targetExtreme) <= tol * 2)
                        {
                            intents.Add(candidate);
                            return true;
                        }
                    }
                    catch
                    {
                        // Combo rejected by Inventor on this geometry/sheet.
                        // Try next (quadIntent, geometry) combo.
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Picks the segment of the curve whose chord midpoint projects to the parameter nearest
        /// targetParam. Returns null if the curve has no segments or none of them can be resolved.
        /// </summary>
        private DrawingCurveSegment? FindSegmentForParam(DrawingCurve curve, Curve2dEvaluator curveEval, double targetParam)
        {
            DrawingCurveSegment? best = null;
            double bestDelta = double.PositiveInfinity;
            foreach (DrawingCurveSegment candSeg in curve.Segments)
            {
                if (candSeg.StartPoint == null || candSeg.EndPoint == null)
                {
                    continue;
                }
                // The midpoint of the chord between the segment's end points is used, not a point
                // on the segment. For an arc it lies off the curve and is projected back onto the
                // curve by GetParamAtPoint.
                double[] mid = {
                    (candSeg.StartPoint.X + candSeg.EndPoint.X) / 2.0,
                    (candSeg.StartPoint.Y + candSeg.EndPoint.Y) / 2.0,
                };
                double[] guessParams = Array.Empty<double>();
                double[] maxDeviations = Array.Empty<double>();
                double[] parameters = Array.Empty<double>();
                SolutionNatureEnum[] solutionTypes = Array.Empty<SolutionNatureEnum>();
                try
                {
                    // The first entry of the Params array is taken as the midpoint's
                    // parameter on the whole curve, which makes it comparable with targetParam.
                    curveEval.GetParamAtPoint(ref mid, ref guessParams, ref maxDeviations, ref parameters, ref solutionTypes);
                    if (parameters.Length == 0)
                    {
                        continue;
                    }
                    double delta = Math.Abs(parameters[0] - targetParam);
                    // The comparison is strict, so when two segments are equally close the earlier
                    // one in curve.Segments wins.
                    if (delta < bestDelta)
                    {
                        bestDelta = delta;
                        best = candSeg;
                    }
                }
                catch
                {
                    // Skip this segment if param resolution fails.
                }
            }
            return best;
        }

        /// <summary>
        /// Spline and similar curves get intents only at their parameter ends. An end is kept when
        /// its coordinate lies within xTol or yTol of either global bound on an axis the curve is
        /// flagged as touching.
        /// </summary>
        private void AddSplineExtremeEndpointIntents(
            System.Collections.Generic.List<GeometryIntent> intents,
            Sheet sheet,
            DrawingCurve curve,
            bool touchesX, bool touchesY,
            double globalMinX, double globalMaxX, double xTol,
            double globalMinY, double globalMaxY, double yTol)
        {
            // For spline / ellipse-arc curves (and any other curve that doesn't
            // fit the line/circle-arc enum profile nicely) we fall back onto the
            // curve parameter endpoints. The curve's start/end points serve as a
            // good proxy for where the curve meets its siblings.
            try
            {
                Curve2dEvaluator evaluator = curve.Evaluator2D;
                evaluator.GetParamExtents(out double using_start, out double using_end);
                double[] startOut = new double[2];
                double[] endOut = new double[2];
                double[] startParams = [using_start];
                double[] endParams = [using_end];
                // A failed evaluation turns that end into NaN. Every comparison with NaN is false,
                // so that end can only be kept by the last-resort rule below.
                try { evaluator.GetPointAtParam(ref startParams, ref startOut); }
                catch { startOut = [double.NaN, double.NaN]; }
                try { evaluator.GetPointAtParam(ref endParams, ref endOut); }
                catch { endOut = [double.NaN, double.NaN]; }

                double startX = startOut[0], startY = startOut[1];
                double endX = endOut[0], endY = endOut[1];

                bool keepStart = false, keepEnd = false;

                if (touchesX)
                {
                    // Either global bound qualifies, so a start point on the left edge or on the
                    // right edge is kept alike.
                    if (Math.Abs(startX - globalMinX) <= xTol || Math.Abs(startX - globalMaxX) <= xTol)
                    {
                        keepStart = true;
                    }
                    if (Math.Abs(endX - globalMinX) <= xTol || Math.Abs(endX - globalMaxX) <= xTol)
                    {
                        keepEnd = true;
                    }
                }
                if (touchesY)
                {
                    if (Math.Abs(startY - globalMinY) <= yTol || Math.Abs(startY - globalMaxY) <= yTol)
                    {
                        keepStart = true;
                    }
                    if (Math.Abs(endY - globalMinY) <= yTol || Math.Abs(endY - globalMaxY) <= yTol)
                    {
                        keepEnd = true;
                    }
                }

                // Last-resort: if nothing keeps the endpoints, keep both so at
                // least one extent dimension still anchors correctly. The
                // worst-case is two extra dims (one X + one Y) on a fully
                // interior spline — still better than zero dims.
                if (!keepStart && !keepEnd)
                {
                    // The last-resort rule also applies when touchesX and touchesY are both false,
                    // because then neither end was checked.
                    keepStart = keepEnd = true;
                }

                if (keepStart)
                {
                    // The on-line check is skipped here, so an intent is kept as soon as it has a
                    // sheet point.
                    AddIntent(intents, sheet, curve, PointIntentEnum.kStartPointIntent, false);
                }
                if (keepEnd)
                {
                    AddIntent(intents, sheet, curve, PointIntentEnum.kEndPointIntent, false);
                }
            }
            catch (Exception ex)
            {
                m_host.Log("AddSplineExtremeEndpointIntents failed.", ex);
                // After any unexpected failure both ends are still attempted. AddIntent logs and
                // swallows its own InvalidOperationException and COMException.
                AddIntent(intents, sheet, curve, PointIntentEnum.kStartPointIntent, false);
                AddIntent(intents, sheet, curve, PointIntentEnum.kEndPointIntent, false);
            }
        }

        /// <summary>
        /// Adds at most one intent, built from the point at refinedParam rather than from a named
        /// quadrant. Adds nothing if that point can't be evaluated or no geometry accepts it. The
        /// label only tags the log message.
        /// </summary>
        private void AddMidpointIntentFallback(
            System.Collections.Generic.List<GeometryIntent> intents,
            Sheet sheet,
            DrawingCurve curve,
            double refinedParam,
            string label)
        {
            // Last-resort intent creation: when no clean Left/Right/Top/Bottom/Start/End
            // PointIntentEnum could be created on either segment or curve, construct
            // a GeometryIntent directly from the refined point's sheet coordinates.
            try
            {
                double[] xy = new double[2];
                double[] pars = [refinedParam];
                try
                {
                    // Without the evaluated point there is nothing to anchor to, so the method
                    // returns quietly instead of logging.
                    curve.Evaluator2D.GetPointAtParam(ref pars, ref xy);
                }
                catch
                {
                    return;
                }

                Curve2dEvaluator curveEval = curve.Evaluator2D;
                // The same segment lookup as in TryAddQuadrantIntent, so both paths try geometry
                // in the same order.
                DrawingCurveSegment? segment = FindSegmentForParam(curve, curveEval, refinedParam);

                // Need a TransientGeometry from the drawing doc to make a Point2d
                // for CreateGeometryIntent(curve, Point2d) overload.
                TransientGeometry tg = sheet.Parent.Parent.TransientGeometry;
                Point2d pt = tg.CreatePoint2d(xy[0], xy[1]);

                // Segment first, then its parent, or the whole curve alone when no segment
                // resolved. The first intent that has a sheet point wins.
                object[] geometryOrder = segment != null
                    ? new object[] { segment, segment.Parent }
                    : new object[] { curve };
                foreach (object geometry in geometryOrder)
                {
                    try
                    {
                        GeometryIntent candidate = geometry is DrawingCurveSegment seg
                            ? sheet.CreateGeometryIntent(seg, pt)
                            : sheet.CreateGeometryIntent((DrawingCurve)geometry, pt);
                        // Unlike TryAddQuadrantIntent, the resulting point is not checked against
                        // the extreme; any intent with a sheet point is accepted.
                        if (candidate?.PointOnSheet != null)
                        {
                            intents.Add(candidate);
                            return;
                        }
                    }
                    catch
                    {
                        // Try next geometry.
                    }
                }
            }
            catch (Exception ex)
            {
                m_host.Log($"AddMidpointIntentFallback [{label}] outer catch.", ex);
            }
        }

        /// <summary>
        /// Golden-section search for the parameter that minimises (findMin) or maximises the given
        /// coordinate (0 = X, 1 = Y), within a window around seedParam that is clamped to the
        /// curve's range. Returns the midpoint of the final bracket.
        /// </summary>
        private static double RefineExtremeParam(
            Curve2dEvaluator evaluator,
            double tMin, double tMax,
            double seedParam,
            int axis,
            bool findMin)
        {
            // A failed evaluation returns NaN, which stops the search below.
            double Eval(Curve2dEvaluator ev, double t, int ax)
            {
                double[] pts = new double[2];
                double[] pars = [t];
                try { ev.GetPointAtParam(ref pars, ref pts); }
                catch { return double.NaN; }
                return pts[ax];
            }

            // The window is ±1/32 of the full range. Example: a range of 0 to 2π gives ±0.196, so
            // a seed at 3.14 searches from about 2.945 to 3.337. A seed near an end is clipped,
            // which makes the window narrower on that side.
            double range = (tMax - tMin) / 32.0;
            double lo = Math.Max(tMin, seedParam - range);
            double hi = Math.Min(tMax, seedParam + range);

            double c = lo;
            double d = hi;
            // Each iteration shrinks the bracket by a factor of 1/phi, about 0.618. Forty
            // iterations shrink it by about 4.4e-9, so a 0.39-wide window ends near 1.7e-9 unless
            // the 1e-12 width stop comes first.
            const double phi = 1.6180339887;

            double p = d - (d - c) / phi;
            double q = c + (d - c) / phi;
            // Both interior points are evaluated again on every iteration instead of reusing one,
            // so each iteration makes two evaluator calls.
            for (int i = 0; i < 40 && (d - c) > 1e-12; i++)
            {
                double fp = Eval(evaluator, p, axis);
                double fq = Eval(evaluator, q, axis);
                if (double.IsNaN(fp) || double.IsNaN(fq))
                {
                    // On an evaluation failure the search stops and the midpoint of the current
                    // bracket is returned, which still lies inside the clamped window.
                    break;
                }
                // On a tie, the left side doesn't count as better, so the bracket moves its left
                // edge to p.
                bool leftBetter = findMin ? fp < fq : fp > fq;
                if (leftBetter)
                {
                    d = q;
                }
                else
                {
                    c = p;
                }
                p = d - (d - c) / phi;
                q = c + (d - c) / phi;
            }
            return (c + d) / 2.0;
        }

        /// <summary>
        /// Pushes 9 evenly spaced samples of the curve, both ends included, through ExpandBounds
        /// together with the caller's running bounds. The bounds are only changed by those calls,
        /// so the caller must set them before the first curve.
        /// </summary>
        private static void ScanCurveCoordinates(DrawingCurve curve, ref double minX, ref double maxX, ref double minY, ref double maxY)
        {
            // Sample the curve's parametric range and accumulate min/max sheet coords.
            // Catches arcs whose bounding extrema lie away from the StartPoint /
            // EndPoint chords.
            try
            {
                Curve2dEvaluator evaluator = curve.Evaluator2D;
                evaluator.GetParamExtents(out double paramMin, out double paramMax);
                // A degenerate range leaves the bounds untouched.
                if (paramMax <= paramMin)
                {
                    return;
                }
                const int sampleCount = 8;
                for (int step = 0; step <= sampleCount; step++)
                {
                    double t = paramMin + (paramMax - paramMin) * step / sampleCount;
                    double[] sample = new double[2];
                    double[] pars = [t];
                    try { evaluator.GetPointAtParam(ref pars, ref sample); }
                    catch { continue; }
                    ExpandBounds(sample[0], sample[1], ref minX, ref maxX, ref minY, ref maxY);
                }
            }
            catch
            {
                // best-effort enrichment; surface no per-curve failure.
            }
        }

        /// <summary>
        /// Sets touchesX or touchesY when any of 9 evenly spaced samples lies within the tolerance
        /// of either edge of the bounds on that axis. Example: bounds X of 0 to 100 with xTol 2
        /// mark a sample at x = 1.5 or x = 98.5. The flags are only ever set to true here, never
        /// cleared.
        /// </summary>
        private static void CheckSampledCurveInZone(DrawingCurve curve, double minX, double maxX, double minY, double maxY, double xTol, double yTol, ref bool touchesX, ref bool touchesY)
        {
            try
            {
                Curve2dEvaluator evaluator = curve.Evaluator2D;
                evaluator.GetParamExtents(out double paramMin, out double paramMax);
                if (paramMax <= paramMin)
                {
                    return;
                }
                const int sampleCount = 8;
                for (int step = 0; step <= sampleCount; step++)
                {
                    double t = paramMin + (paramMax - paramMin) * step / sampleCount;
                    double[] sample = new double[2];
                    double[] pars = [t];
                    try { evaluator.GetPointAtParam(ref pars, ref sample); }
                    catch { continue; }
                    double sampledX = sample[0];
                    double sampledY = sample[1];
                    // Once a flag is set it isn't tested again, and the loop stops as soon as both
                    // flags are set.
                    if (!touchesX && (sampledX <= minX + xTol || sampledX >= maxX - xTol))
                    {
                        touchesX = true;
                    }
                    if (!touchesY && (sampledY <= minY + yTol || sampledY >= maxY - yTol))
                    {
                        touchesY = true;
                    }
                    if (touchesX && touchesY)
                    {
                        return;
                    }
                }
            }
            catch
            {
                // best-effort; the flags keep whatever was found so far.
            }
        }

        /// <summary>
        /// Applies a precision only when one is given; null leaves the dimension's precision
        /// unchanged. Only InvalidOperationException and COMException are logged and swallowed; any
        /// other exception reaches the caller.
        /// </summary>
        private void ApplyDimensionPrecisionOverride(
            LinearGeneralDimension dimension,
            int? precisionOverride)
        {
            ArgumentNullException.ThrowIfNull(dimension);

            if (!precisionOverride.HasValue)
            {
                return;
            }

            try
            {
                dimension.Precision = precisionOverride.Value;
            }
            catch (InvalidOperationException ex)
            {
                m_host.Log(
                    $"Failed to override dimension precision for '{dimension.Text?.Text}'.",
                    ex);
            }
            catch (COMException ex)
            {
                m_host.Log(
                    $"Failed to override dimension precision for '{dimension.Text?.Text}'.",
                    ex);
            }
        }

        /// <summary>
        /// Adds the intent at a named point of the whole curve. With onLineCheck set, the intent
        /// must also pass IntentIsOnCurve. Intents without a sheet point are dropped without
        /// logging.
        /// </summary>
        private void AddIntent(
            List<GeometryIntent> intents,
            Sheet sheet,
            DrawingCurve drawingCurve,
            PointIntentEnum intentPlace,
            bool onLineCheck)
        {
            ArgumentNullException.ThrowIfNull(intents);
            ArgumentNullException.ThrowIfNull(sheet);
            ArgumentNullException.ThrowIfNull(drawingCurve);

            try
            {
                GeometryIntent intent = sheet
                                            .CreateGeometryIntent(drawingCurve, intentPlace);
                if (intent.PointOnSheet == null)
                {
                    return;
                }

                if (!onLineCheck || IntentIsOnCurve(intent))
                {
                    intents.Add(intent);
                }
            }
            catch (InvalidOperationException ex)
            {
                // The log includes the view name through drawingCurve.Parent, so the message
                // identifies which view rejected the intent type.
                m_host.Log(
                    $"Failed to create geometry intent '{intentPlace}' for view '{drawingCurve.Parent.Name}'.",
                    ex);
            }
            catch (COMException ex)
            {
                m_host.Log(
                    $"Failed to create geometry intent '{intentPlace}' for view '{drawingCurve.Parent.Name}'.",
                    ex);
            }
        }

        /// <summary>
        /// Returns true only when the intent's geometry is a whole DrawingCurve and projecting its
        /// sheet point back onto that curve fills the Params array. Intents built on a
        /// segment therefore always return false.
        /// </summary>
        private static bool IntentIsOnCurve(GeometryIntent intent)
        {
            ArgumentNullException.ThrowIfNull(intent);

            if (intent.Geometry is not DrawingCurve curve || intent.PointOnSheet == null)
            {
                return false;
            }

            double[] point = [intent.PointOnSheet.X, intent.PointOnSheet.Y];
            double[] guessParams = [];
            double[] maxDeviations = [];
            double[] parameters = [];
            SolutionNatureEnum[] solutions = [];

            try
            {
                curve.Evaluator2D.GetParamAtPoint(
                    ref point,
                    ref guessParams,
                    ref maxDeviations,
                    ref parameters,
                    ref solutions);

                // The result is decided by whether the Params array has any entries.
                // Evaluator failures raised as ArgumentException or COMException count as not on
                // the curve.
                return parameters.Length > 0;
            }
            catch (ArgumentException)
            {
                return false;
            }
            catch (COMException)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the first non-tangent straight edge of the view. Failing that, it returns the
        /// first non-tangent edge of any type, and null when the view has only tangent edges or
        /// none.
        /// </summary>
        private static DrawingCurve? GetPreferredBalloonCurve(DrawingView drawingView)
        {
            ArgumentNullException.ThrowIfNull(drawingView);

            DrawingCurve? fallbackCurve = null;

            foreach (DrawingCurve drawingCurve in drawingView.get_DrawingCurves(Type.Missing))
            {
                if (drawingCurve.EdgeType == DrawingEdgeTypeEnum.kTangentEdge)
                {
                    continue;
                }

                if (drawingCurve.ProjectedCurveType is Curve2dTypeEnum.kLineCurve2d or
                    Curve2dTypeEnum.kLineSegmentCurve2d)
                {
                    // A straight edge ends the search at once, so later straight edges are never
                    // considered.
                    return drawingCurve;
                }

                // ??= keeps the first non-line candidate and ignores the later ones.
                fallbackCurve ??= drawingCurve;
            }

            return fallbackCurve;
        }

        /// <summary>
        /// Circles and ellipses, full or arc, anchor at their right quadrant point. Every other
        /// curve type, lines included, anchors at its end point.
        /// </summary>
        private static PointIntentEnum GetPreferredIntent(DrawingCurve drawingCurve)
        {
            ArgumentNullException.ThrowIfNull(drawingCurve);

            return drawingCurve.ProjectedCurveType switch
            {
                Curve2dTypeEnum.kLineCurve2d => PointIntentEnum.kEndPointIntent,
                Curve2dTypeEnum.kCircleCurve2d or
                Curve2dTypeEnum.kCircularArcCurve2d or
                Curve2dTypeEnum.kEllipseFullCurve2d or
                Curve2dTypeEnum.kEllipticalArcCurve2d => PointIntentEnum.kCircularRightPointIntent,
                _ => PointIntentEnum.kEndPointIntent
            };
        }

        /// <summary>
        /// A view takes the isometric path unless its camera orientation is read successfully and
        /// is one of StandardOrthographicOrientations. A failed camera read therefore also leads to
        /// the isometric path.
        /// </summary>
        private bool IsIsoOrAngledView(DrawingView drawingView)
        {
            ArgumentNullException.ThrowIfNull(drawingView);

            int? orientation = TryGetCameraOrientation(drawingView);
            if (orientation.HasValue &&
                StandardOrthographicOrientations.Contains(orientation.Value))
            {
                m_host.Log(
                    $"View '{drawingView.Name}': camera orientation {orientation.Value} is a standard orthographic view.");
                return false;
            }

            m_host.Log(
                $"View '{drawingView.Name}': camera orientation {orientation?.ToString() ?? "null"} is not standard-orthographic; using the isometric path.");
            return true;
        }

        private static int? TryGetCameraOrientation(DrawingView drawingView)
        {
            try
            {
                // The orientation enum is cast to int for the lookup. A missing camera gives null
                // through ?., and any exception thrown while reading it also gives null.
                return (int?)drawingView.Camera?.ViewOrientationType;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Wraps the core method so that a failure while dimensioning one view is logged and
        /// reported as false instead of ending the caller's loop over views.
        /// </summary>
        private bool TryAddIsoAxisExtentDimensions(
            DrawingView drawingView,
            int? precisionOverride = null)
        {
            ArgumentNullException.ThrowIfNull(drawingView);

            // This check sits outside the try block because the catch needs m_host to log. An
            // uninitialized module throws instead of returning false.
            if (m_host == null)
            {
                throw new InvalidOperationException("The Drawing module has not been initialized.");
            }

            try
            {
                return TryAddIsoAxisExtentDimensionsCore(drawingView, precisionOverride);
            }
            catch (Exception ex)
            {
                m_host.Log($"Iso extent failed for view '{drawingView.Name}'.", ex);
                return false;
            }
        }

        /// <summary>
        /// Dimensions each model axis of the referenced range box with one line-to-line dimension.
        /// Returns true when at least one axis was placed and validated. An axis that fails doesn't
        /// stop the others.
        /// </summary>
        private bool TryAddIsoAxisExtentDimensionsCore(
            DrawingView drawingView,
            int? precisionOverride)
        {
            // Without the model range box there are no extent planes to measure between.
            if (!TryGetReferencedModelBox(drawingView, out Box rangeBox))
            {
                m_host.Log($"Iso extent skipped for view '{drawingView.Name}': referenced model data unavailable.");
                return false;
            }

            List<IsoEdge> edges = CollectIsoEdges(drawingView);
            // At least two edges are needed because every dimension joins one edge on each of two
            // planes.
            if (edges.Count < 2)
            {
                m_host.Log($"Iso extent skipped for view '{drawingView.Name}': fewer than two projected line edges.");
                return false;
            }

            m_host.Log($"Iso extent for '{drawingView.Name}': {edges.Count} projected line edges. RangeBox X={Extent(rangeBox, 0):F3}, Y={Extent(rangeBox, 1):F3}, Z={Extent(rangeBox, 2):F3}.");

            int added = 0;

            // Projected screen direction of each RangeBox axis, and the lane
            // each axis's dimension is placed on.
            Point2d[] laneDirs = new Point2d[3];
            for (int i = 0; i < 3; i++)
            {
                // Each axis's projected direction is computed before the lanes are assigned,
                // because AssignLanes receives all three directions at once.
                laneDirs[i] = ProjectedAxisDir(drawingView, i);
            }
            int[] axisLane = AssignLanes(laneDirs);

            // Projected corners of the RangeBox, computed once per view and
            // shared by all three axes.
            ProjectedCorners corners = ComputeProjectedCorners(drawingView, rangeBox);

            // Axes are handled in X, Y, Z order, and each axis gets its own chance to place a
            // dimension.
            for (int axis = 0; axis < 3; axis++)
            {
                double expectedExtent = Extent(rangeBox, axis);
                // A zero-thickness axis, such as a flat part with a Z extent of 0, gets no
                // dimension.
                if (expectedExtent < 1e-9)
                {
                    continue;
                }

                // This call leaves allowProjectedFallback at its default of false, so only
                // parallel edge pairs are tried here.
                if (AddAxisLineToLine(drawingView, rangeBox, edges, axis, expectedExtent, precisionOverride, laneDirs[axis], axisLane[axis], corners))
                {
                    added++;
                }
            }

            if (added == 0)
            {
                m_host.Log($"Iso extent produced no validated dimension for view '{drawingView.Name}'.");
            }

            return added > 0;
        }

        /// <summary>
        /// Finds edges lying on the min and max faces of the range box along the axis. It scores
        /// every cross-plane parallel pair by how close its sheet separation is to the model
        /// extent, plus a placement penalty, and tries up to 12 of the best pairs until one is
        /// placed and validated.
        /// </summary>
        private bool AddAxisLineToLine(
            DrawingView drawingView,
            Box rangeBox,
            List<IsoEdge> edges,
            int axis,
            double expectedExtent,
            int? precisionOverride,
            Point2d axisDir,
            int lane,
            ProjectedCorners corners,
            bool allowProjectedFallback = false)
        {
            // The two extent planes of this axis.
            double axisMin = AxisValue(rangeBox.MinPoint, axis);
            double axisMax = AxisValue(rangeBox.MaxPoint, axis);

            // Gather the edges lying on each plane.
            double planeTolerance = Math.Max(0.3, expectedExtent * 0.01);
            // An edge counts as lying on a face when its position on this axis is within
            // planeTolerance of that face. Example: an extent of 50 gives a tolerance of max(0.3,
            // 0.5) = 0.5; an extent of 10 gives the floor of 0.3.
            List<IsoEdge> minPlaneEdges = edges.Where(e => Math.Abs(EdgePosition(e, axis) - axisMin) <= planeTolerance).ToList();
            List<IsoEdge> maxPlaneEdges = edges.Where(e => Math.Abs(EdgePosition(e, axis) - axisMax) <= planeTolerance).ToList();

            m_host.Log($"Iso extent axis {AxisName(axis)} for '{drawingView.Name}': {minPlaneEdges.Count} min + {maxPlaneEdges.Count} max-plane edges (target {expectedExtent:F3}, tol {planeTolerance:F3}).");

            // A dimension needs one edge on each plane that we can measure across.
            if (minPlaneEdges.Count == 0 || maxPlaneEdges.Count == 0)
            {
                m_host.Log($"Iso extent axis {AxisName(axis)} skipped for '{drawingView.Name}': no edge on both extent planes.");
                return false;
            }

            // Every parallel cross-plane pair, cheapest first. The best pair is
            // the one whose sheet separation is nearest the exact model extent.
            List<(IsoEdge Min, IsoEdge Max, double Score)> candidates = [];
            // Every min edge is paired with every max edge, so the number of candidates is the
            // product of the two list sizes before the cut to 12.
            foreach (IsoEdge minEdge in minPlaneEdges)
            {
                foreach (IsoEdge maxEdge in maxPlaneEdges)
                {
                    double separation = ParallelLineDistance(minEdge, maxEdge, out bool parallel);
                    // Pairs that aren't parallel, or whose distance is infinite, are skipped
                    // because a line-to-line dimension can't measure across them.
                    if (!parallel || double.IsInfinity(separation))
                    {
                        continue;
                    }

                    // Score = how far the measured gap misses the exact model
                    // extent, plus a placement penalty for the dimension.
                    double score = Math.Abs(separation - expectedExtent)
                        + PlacementPenalty(drawingView, minEdge.SheetMid, maxEdge.SheetMid);
                    candidates.Add((minEdge, maxEdge, score));
                }
            }

            // Fallback: when no edge pair is parallel, take every cross-plane
            // pair, scored by placement penalty alone.
            if (allowProjectedFallback && candidates.Count == 0)
            {
                foreach (IsoEdge minEdge in minPlaneEdges)
                {
                    foreach (IsoEdge maxEdge in maxPlaneEdges)
                    {
                        double penalty = PlacementPenalty(drawingView, minEdge.SheetMid, maxEdge.SheetMid);
                        candidates.Add((minEdge, maxEdge, penalty));
                    }
                }
            }

            // A lower score is better. List.Sort is not stable, so pairs with equal scores may be
            // tried in any order.
            candidates.Sort((a, b) => a.Score.CompareTo(b.Score));

            // Try the best-scoring candidate pairs in order until one is placed
            // and validated.
            const int maxAttempts = 12;
            {
                int attempts = 0;
                // Only the 12 lowest scores are tried, which caps the number of placement attempts
                // on views with many edges.
                foreach ((IsoEdge minEdge, IsoEdge maxEdge, double score) in candidates.Take(maxAttempts))
                {
                    attempts++;
                    try
                    {
                        // A placement that throws is logged, and the next pair is tried. Only a
                        // validated placement ends the search.
                        if (TryPlaceIsoLineToLineDimension(drawingView, axis, expectedExtent, minEdge, maxEdge, precisionOverride, axisDir, lane, corners))
                        {
                            m_host.Log($"Iso extent axis {AxisName(axis)} placed+validated for '{drawingView.Name}' (attempt {attempts}, score={score:F3}).");
                            return true;
                        }
                    }
                    catch (Exception ex)
                    {
                        m_host.Log($"Iso extent axis {AxisName(axis)} placement failed for '{drawingView.Name}'.", ex);
                    }
                }
            }

            // Reached when every tried pair failed, or when no candidate survived the parallel
            // filter.
            m_host.Log($"Iso extent axis {AxisName(axis)} not placed for '{drawingView.Name}': no parallel edge pair measured {expectedExtent:F3}.");
            return false;
        }
    }
}
