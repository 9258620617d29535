/*
 * Holds the drawing module's part classification, progress counting, single and batch Make drawing
 * commands, and the helpers that put overall-size dimensions on the iso view. CreateDrawing checks
 * the active document and loads the configuration. It resolves a template, shows the options
 * dialog, sizes the progress screen with CountProgressSteps and hands the work to
 * CreateDrawingForDocument through a status callback. For iso dimensions, CollectIsoEdges turns
 * straight projected edges into IsoEdge records. ProjectedAxisDir, AssignLanes and
 * ComputeProjectedCorners feed CalculateTextOrigin. Each candidate dimension is checked with
 * ValueMatchesExtent, then finished by FinalizeIsoDimension or deleted. Every step reaches the
 * application and the log through the shared m_host.
 */
using Inventor;
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using PropertyTools.Modules;
using DrawingModule.UI;
using System.Linq;
using System.Runtime.InteropServices;
using System.Reflection;
using System.IO;
using System.Windows.Forms;

namespace DrawingModule
{
    public sealed partial class DrawingModule : IPropertyToolsModule, IDisposable
    {
        /// <summary>
        /// Returns Generic for anything that is not a PartDocument, including null. Otherwise it
        /// checks SubType first and the property scan second, so a part matching both tests is
        /// classed as SheetMetal.
        /// </summary>
        internal static PartDocumentKind GetPartDocumentKind(Inventor._Document? document)
        {
            if (document is not PartDocument partDocument)
            {
                return PartDocumentKind.Generic;
            }

            // A COMException while reading SubType is swallowed, and classification falls through
            // to the property scan instead of failing.
            try
            {
                // Ordinal comparison against one fixed SubType string; only an exact,
                // case-sensitive match gives SheetMetal.
                if (string.Equals(
                        partDocument.SubType,
                        "{9C464203-9BAE-11D3-8BAD-0060B0CE6BB4}",
                        StringComparison.Ordinal))
                {
                    return PartDocumentKind.SheetMetal;
                }
            }
            catch (COMException)
            {
            }

            // Walks every property in every property set and returns Profile on the first property
            // named "G_L", compared without regard to case; a COM failure part-way through the
            // scan gives Generic.
            try
            {
                foreach (PropertySet propertySet in partDocument.PropertySets)
                {
                    foreach (Inventor.Property property in propertySet)
                    {
                        if (string.Equals(property.Name, "G_L", StringComparison.OrdinalIgnoreCase))
                        {
                            return PartDocumentKind.Profile;
                        }
                    }
                }
            }
            catch (COMException)
            {
            }

            return PartDocumentKind.Generic;
        }

        /// <summary>
        /// Total step count for the progress screen; it must match the number of ReportStep calls
        /// made while building. Example: layout sheet with base, side and iso views, no parts list
        /// or auto-dimension, no other options, and a presentation document present gives 1 + 3 + 1
        /// = 5.
        /// </summary>
        private static int CountProgressSteps(MakeDrawingOptions options, bool hasPresentationDocument)
        {
            // The starting 1 is the "Creating drawing document…" step that CreateDrawing reports
            // before building begins.
            int steps = 1;

            // The five layout options count only when CreateLayoutSheet is set; with the layout
            // sheet off they add nothing even if true.
            if (options.CreateLayoutSheet)
            {
                if (options.CreateBaseView)
                {
                    steps++;
                }

                if (options.CreateSideView)
                {
                    steps++;
                }

                if (options.CreateIsoView)
                {
                    steps++;
                }

                if (options.PlacePartsList)
                {
                    steps++;
                }

                if (options.AutoDimension)
                {
                    steps++;
                }
            }

            if (options.MakeIndividualProfileViews)
            {
                steps++;
            }

            if (options.PlaceSheetMetalViews)
            {
                steps++;
            }

            if (options.PlaceOtherPartViews)
            {
                steps++;
            }

            if (options.PlaceAssemblyViews)
            {
                steps++;
            }

            // A presentation sheet counts only when a matching presentation document exists, the
            // same condition CreateDrawing passes in as hasPresentationDocument.
            if (options.CreatePresentationSheet && hasPresentationDocument)
            {
                steps++;
            }

            return steps;
        }

        // ------------------------------------------------------------------
        // Iso extent dimensions (main-sheet iso view only)
        // ------------------------------------------------------------------
        //
        // The iso view of a part is often a view the user has moved/rotated/cropped, so the standard
        // ViewBoxExtentDimension API (which measures the base/side views because they sit on main sheet axes)
        // is the wrong tool. Instead, for each model axis we find the two iso projection edges with extreme
        // sheet coordinates along that model axis and add an aligned/broken dimension between them.
        //
        // Two placement strategies are tried in priority order:
        //   1. Plain line-to-line aligned between the two extreme lines.
        //      Accepted only if Inventor actually measures the expected extent on those picks.
        //   2. Orthographic between the two extreme PointOnSheet geometry intents.
        //
        // Value matching is unit-agnostic: the model value is compared against {cm, mm, in, dm} times the
        // expected extent so a wrong unit conversion factor is not mistaken for a wrong dimension. cm is
        // deliberately first because an internal model value of exactly 1 is equally consistent with the
        // document's mm and inch units — cm is the only assumption the module itself makes.

        private bool TryPlaceIsoLineToLineDimension(
            DrawingView drawingView, int axis, double expectedExtent,
            IsoEdge minEdge, IsoEdge maxEdge, int? precisionOverride,
            Inventor.Point2d axisDir, int lane, ProjectedCorners corners)
        {
            // Intents are built on the whole curves, not on points, so Inventor picks the measured
            // locations itself; this is why the result must be checked against the expected
            // extent.
            var sheet = drawingView.Parent;
            var minIntent = sheet.CreateGeometryIntent(minEdge.Curve);
            var maxIntent = sheet.CreateGeometryIntent(maxEdge.Curve);
            // With either intent missing, the method returns false before anything is added to the
            // sheet, so the caller can try the next strategy.
            if (minIntent == null || maxIntent == null)
            {
                return false;
            }

            // The text origin is offset outward from the projected range box by this axis's lane,
            // keeping the three axis dimensions apart.
            var textOrigin = CalculateTextOrigin(drawingView, minEdge.SheetMid, maxEdge.SheetMid, axisDir, lane, corners, m_host.InventorApp.TransientGeometry);
            // Exceptions from AddLinear are not caught here and pass to the caller.
            LinearGeneralDimension dimension = sheet.DrawingDimensions.GeneralDimensions.AddLinear(
                textOrigin, minIntent, maxIntent, DimensionTypeEnum.kAlignedDimensionType);

            // The dimension is placed first and validated afterwards, because the measured value
            // is only known once Inventor has created it.
            if (ValueMatchesExtent(dimension.ModelValue, expectedExtent, out var scaleNote))
            {
                FinalizeIsoDimension(dimension, sheet, precisionOverride);
                m_host.Log($"Iso extent axis {AxisName(axis)} line-to-line accepted (ModelValue={dimension.ModelValue:F4}, target={expectedExtent:F4}, {scaleNote}).");
                return true;
            }

            m_host.Log($"Iso extent axis {AxisName(axis)} line-to-line gave value {dimension.ModelValue:F4} which does not match target {expectedExtent:F4}; deleting.");
            // A rejected dimension is deleted so no wrong value stays on the sheet. A failed
            // delete is only logged, and the method still returns false.
            try { dimension.Delete(); } catch (COMException ex) { m_host.Log("Iso extent failed to delete a rejected dimension.", ex); }
            return false;
        }

        /// <summary>
        /// Scans the iso view for measurable projection edges — straight lines that are not tangent edges —
        /// and converts each one's two model-space endpoints into sheet coordinates.
        /// </summary>
        private List<IsoEdge> CollectIsoEdges(DrawingView drawingView)
        {
            // The sheet midpoint computed below is created through this TransientGeometry object.
            var edges = new List<IsoEdge>();
            var tg = m_host.InventorApp.TransientGeometry;

            // Type.Missing leaves the optional argument of get_DrawingCurves unset, so every curve
            // of the view is visited.
            foreach (DrawingCurve curve in drawingView.get_DrawingCurves(Type.Missing))
            {
                // Tangent edges are skipped and never become dimension candidates.
                if (curve.EdgeType == DrawingEdgeTypeEnum.kTangentEdge)
                {
                    continue;
                }

                var projected = curve.ProjectedCurveType;
                // Only straight projections (infinite or bounded lines) are kept, because aligned
                // line-to-line dimensions need straight geometry.
                if (projected != Curve2dTypeEnum.kLineCurve2d
                    && projected != Curve2dTypeEnum.kLineSegmentCurve2d)
                {
                    continue;
                }

                object modelGeometry;
                try
                {
                    // Reading ModelGeometry can throw for some curves; any exception just skips
                    // that curve.
                    modelGeometry = curve.ModelGeometry;
                }
                catch
                {
                    continue;
                }

                // Curves whose model geometry is not an edge with two vertices are dropped.
                if (!TryGetEdgeVertices(modelGeometry, out var pointOne, out var pointTwo))
                {
                    continue;
                }

                Inventor.Point2d sheetStart;
                Inventor.Point2d sheetEnd;
                try
                {
                    // Both endpoints are projected to sheet space. A projection failure is logged
                    // and only that curve is skipped, so one bad curve does not stop the scan.
                    sheetStart = drawingView.ModelToSheetSpace(pointOne);
                    sheetEnd = drawingView.ModelToSheetSpace(pointTwo);
                }
                catch (Exception ex)
                {
                    m_host.Log($"Iso extent: ModelToSheetSpace failed for a curve in view '{drawingView.Name}'.", ex);
                    continue;
                }

                // The sheet midpoint is kept with each edge and later serves as the anchor for
                // text placement in TryPlaceIsoLineToLineDimension.
                var sheetMid = tg.CreatePoint2d((sheetStart.X + sheetEnd.X) / 2.0, (sheetStart.Y + sheetEnd.Y) / 2.0);
                edges.Add(new IsoEdge(curve,
                    pointOne.X, pointOne.Y, pointOne.Z,
                    pointTwo.X, pointTwo.Y, pointTwo.Z,
                    sheetMid, sheetStart, sheetEnd));
            }

            return edges;
        }

        /// <summary>
        /// Falls back to an orthographic dimension between the two point-extremes along the projected
        /// axis direction, using one geometry intent per straight line segment. Returns false if the setup
        /// fails or the dimension's value doesn't match the expected extent.
        /// </summary>
        private bool TryAddBrokenOrthoPointExtentDimension(
            DrawingView drawingView, Inventor.Box rangeBox, List<IsoEdge> edges, int axis, double expectedExtent,
            int? precisionOverride, Inventor.Point2d axisDirection)
        {
            // Chooses the sheet coordinate along which the axis projects more strongly. Example:
            // direction (0.8, -0.5) uses X and gives a horizontal dimension; (0.3, 0.9) uses Y and
            // gives a vertical one.
            bool xProj = Math.Abs(axisDirection.X) > Math.Abs(axisDirection.Y);
            IsoEdge? minEdge = null;
            IsoEdge? maxEdge = null;
            Inventor.Point2d? minPoint = null;
            Inventor.Point2d? maxPoint = null;
            double minVal = double.PositiveInfinity;
            double maxVal = double.NegativeInfinity;

            // Every edge endpoint is checked, so the extremes are endpoint positions on the sheet,
            // not edge midpoints.
            foreach (var edge in edges)
            {
                double valueStart = xProj ? edge.SheetStart.X : edge.SheetStart.Y;
                double valueEnd = xProj ? edge.SheetEnd.X : edge.SheetEnd.Y;

                // Strict comparisons mean that on a tie the first endpoint found stays the
                // extreme.
                if (valueStart < minVal) { minVal = valueStart; minEdge = edge; minPoint = edge.SheetStart; }
                if (valueEnd < minVal) { minVal = valueEnd; minEdge = edge; minPoint = edge.SheetEnd; }
                if (valueStart > maxVal) { maxVal = valueStart; maxEdge = edge; maxPoint = edge.SheetStart; }
                if (valueEnd > maxVal) { maxVal = valueEnd; maxEdge = edge; maxPoint = edge.SheetEnd; }
            }

            // An empty edge list leaves both extremes unset, and the method returns false.
            if (minEdge == null || maxEdge == null)
            {
                return false;
            }

            IsoEdge minExtremeEdge = minEdge.Value;
            IsoEdge maxExtremeEdge = maxEdge.Value;

            // When one curve holds both extremes, the two intents would sit on the same curve, so
            // this strategy gives up.
            if (ReferenceEquals(minExtremeEdge.Curve, maxExtremeEdge.Curve))
            {
                return false;
            }

            var sheet = drawingView.Parent;
            GeometryIntent? minIntent = null;
            GeometryIntent? maxIntent = null;
            try
            {
                // Each intent is pinned to the extreme sheet point on its curve, so the dimension
                // measures between those exact points.
                minIntent = sheet.CreateGeometryIntent(minExtremeEdge.Curve, minPoint!);
                maxIntent = sheet.CreateGeometryIntent(maxExtremeEdge.Curve, maxPoint!);
            }
            catch (Exception ex)
            {
                m_host.Log($"Broken orthographic point extent: intent creation failed for view '{drawingView.Name}'.", ex);
                return false;
            }

            // Intents that do not resolve to a point on the sheet cannot anchor an orthographic
            // dimension.
            if (minIntent?.PointOnSheet == null || maxIntent?.PointOnSheet == null)
            {
                return false;
            }

            // The text goes 1.0 sheet unit above the view for a horizontal dimension, or 1.0 to
            // the left of it for a vertical one, always just outside the view outline.
            var textOrigin = xProj
                ? m_host.InventorApp.TransientGeometry.CreatePoint2d(
                    drawingView.Center.X,
                    drawingView.Center.Y + drawingView.Height / 2.0 + OuterDimensionOffset)
                : m_host.InventorApp.TransientGeometry.CreatePoint2d(
                    drawingView.Center.X - drawingView.Width / 2.0 - OuterDimensionOffset,
                    drawingView.Center.Y);

            try
            {
                LinearGeneralDimension dimension = sheet.DrawingDimensions.GeneralDimensions.AddLinear(
                    textOrigin, minIntent, maxIntent,
                    xProj ? DimensionTypeEnum.kHorizontalDimensionType : DimensionTypeEnum.kVerticalDimensionType);
                try
                {
                    // The break symbol is set on the dimension's style; a COM refusal is ignored
                    // and placement continues.
                    dimension.Style.ShowBreakSymbol = true;
                }
                catch (COMException)
                {
                }

                // Here the raw override is passed, unlike FinalizeIsoDimension, which resolves a
                // unit-based default first.
                ApplyDimensionPrecisionOverride(dimension, precisionOverride);
                // The drawing document is updated before ModelValue is read, so the value checked
                // next comes from an updated document; a failed update is ignored.
                try
                {
                    ((DrawingDocument)drawingView.Parent.Parent).Update();
                }
                catch
                {
                }

                // Same unit-agnostic check as the line-to-line strategy; a mismatch deletes the
                // dimension and returns false.
                if (!ValueMatchesExtent(dimension.ModelValue, expectedExtent, out _))
                {
                    m_host.Log($"Broken orthographic point extent for view '{drawingView.Name}' gave value {dimension.ModelValue:F4} which does not match target {expectedExtent:F4}; deleting.");
                    try { dimension.Delete(); } catch (COMException ex) { m_host.Log("Broken orthographic point extent failed to delete a rejected dimension.", ex); }
                    return false;
                }

                m_host.Log($"Broken orthographic point extent placed for view '{drawingView.Name}' (axis {AxisName(axis)}).");
                return true;
            }
            catch (Exception ex)
            {
                m_host.Log($"Broken orthographic point extent failed for view '{drawingView.Name}'.", ex);
                return false;
            }
        }

        /// <summary>
        /// Reads the two endpoints of a projected model edge (kDrawingCurve's ModelGeometry is typically an
        /// EdgeProxy, but an unresolved reference can expose a plain Edge).
        /// </summary>
        private bool TryGetEdgeVertices(object modelGeometry, out Inventor.Point pointOne, out Inventor.Point pointTwo)
        {
            // The outputs are set to null! so every false return leaves them assigned; callers
            // must only read them after a true result.
            pointOne = null!;
            pointTwo = null!;
            try
            {
                // Both cases read the start and stop vertex points; any other geometry type, or a
                // missing vertex, falls through to false.
                switch (modelGeometry)
                {
                    case EdgeProxy proxy when proxy.StartVertex != null && proxy.StopVertex != null:
                        pointOne = proxy.StartVertex.Point;
                        pointTwo = proxy.StopVertex.Point;
                        return true;
                    case Edge edge when edge.StartVertex != null && edge.StopVertex != null:
                        pointOne = edge.StartVertex.Point;
                        pointTwo = edge.StopVertex.Point;
                        return true;
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged here, not the exception object, and the
                // method returns false.
                m_host.Log($"Iso extent: could not read model edge vertices ({ex.Message}).");
            }

            return false;
        }

        /// <summary>Midpoint of an edge's model-space extent along the given axis.</summary>
        private static double EdgePosition(IsoEdge edge, int axis)
        {
            // Example: an edge from x = 2 to x = 6 gives 4 for axis 0. Any axis value other than 0
            // or 1 is treated as Z.
            return axis switch
            {
                0 => (edge.ax + edge.bx) / 2.0,
                1 => (edge.ay + edge.by) / 2.0,
                _ => (edge.az + edge.bz) / 2.0,
            };
        }

        /// <summary>
        /// Perpendicular distance between two edges that run (nearly) parallel to one another, or
        /// PositiveInfinity when the edges are not parallel/valid. parallel is set true when the lines are
        /// parallel (including collinear).
        /// </summary>
        private static double ParallelLineDistance(IsoEdge a, IsoEdge b, out bool parallel)
        {
            parallel = false;
            // Direction vectors of both edges in model space, taken from their stored endpoints.
            double dax = a.bx - a.ax, day = a.by - a.ay, daz = a.bz - a.az;
            double dbx = b.bx - b.ax, dby = b.by - b.ay, dbz = b.bz - b.az;
            double lenA = Math.Sqrt(dax * dax + day * day + daz * daz);
            double lenB = Math.Sqrt(dbx * dbx + dby * dby + dbz * dbz);
            // Degenerate edges shorter than 1e-9 have no direction and are treated as not
            // parallel.
            if (lenA < 1e-9 || lenB < 1e-9)
            {
                return double.PositiveInfinity;
            }

            // The normalised dot product is the cosine of the angle between the edges; its
            // absolute value is used, so opposite directions still count. Anything below 0.98 (an
            // angle of more than about 11.5 degrees) is rejected.
            double dot = (dax * dbx + day * dby + daz * dbz) / (lenA * lenB);
            if (Math.Abs(dot) < 0.98)
            {
                return double.PositiveInfinity;
            }

            // The vector from a's start to b's start has its component along a's unit direction
            // removed; the remainder's length is the perpendicular gap. Example: a from (0,0,0) to
            // (10,0,0) and b from (0,5,0) to (10,5,0) give 5.
            double ux = dax / lenA, uy = day / lenA, uz = daz / lenA;
            double vx = b.ax - a.ax, vy = b.ay - a.ay, vz = b.az - a.az;
            double proj = vx * ux + vy * uy + vz * uz;
            double px = vx - proj * ux, py = vy - proj * uy, pz = vz - proj * uz;
            parallel = true;
            return Math.Sqrt(px * px + py * py + pz * pz);
        }

        /// <summary>
        /// Mild penalty (≤ 0) preferring lane points closer to the view centre.
        /// </summary>
        private static double PlacementPenalty(DrawingView drawingView, Inventor.Point2d pointOne, Inventor.Point2d pointTwo)
        {
            // The score is the squared distance from the view centre times 0.0001, negated.
            // Example: a midpoint 10 units from the centre scores -0.01, so a point at the centre,
            // scoring 0, ranks highest.
            double midX = (pointOne.X + pointTwo.X) * 0.5;
            double midY = (pointOne.Y + pointTwo.Y) * 0.5;
            double dx = midX - drawingView.Center.X;
            double dy = midY - drawingView.Center.Y;
            return -(dx * dx + dy * dy) * 0.0001;
        }

        /// <summary>Model-axis component (0 = X, 1 = Y, 2 = Z) of a model-space point.</summary>
        private static double AxisValue(Inventor.Point point, int axis)
        {
            return axis switch
            {
                0 => point.X,
                1 => point.Y,
                _ => point.Z,
            };
        }

        /// <summary>Model-space range-box extent along a given axis (0 = X, 1 = Y, 2 = Z).</summary>
        private static double Extent(Inventor.Box box, int axis)
        {
            // Math.Abs keeps the extent non-negative even if the box corners are stored in either
            // order.
            return axis switch
            {
                0 => Math.Abs(box.MaxPoint.X - box.MinPoint.X),
                1 => Math.Abs(box.MaxPoint.Y - box.MinPoint.Y),
                _ => Math.Abs(box.MaxPoint.Z - box.MinPoint.Z),
            };
        }

        private static string AxisName(int axis) => axis switch { 0 => "X", 1 => "Y", _ => "Z" };

        /// <summary>
        /// True if <paramref name="modelValue"/> equals <paramref name="expectedCm"/> expressed in any of the
        /// supported document units (cm, mm, inch, dm). cm is checked first because an internal model value of
        /// exactly 1 is equally consistent with mm and inch documents — cm is the only real assumption.
        /// </summary>
        private static bool ValueMatchesExtent(double modelValue, double expectedCm, out string? scaleNote)
        {
            (double Factor, string Name)[] scales =
            {
                (1.0, "cm"),
                (10.0, "mm"),
                (0.393700787, "in"),
                (0.1, "dm"),
            };

            // Scales are tried in order and the first match wins, so the reported unit for an
            // ambiguous value is the earliest one in the list.
            foreach (var (factor, name) in scales)
            {
                double expected = expectedCm * factor;
                // The tolerance is 0.5% of the scaled value, with a 1e-6 floor for near-zero
                // extents. Example: expectedCm 12.5 scaled to mm is 125, and anything within 0.625
                // of it matches.
                double tolerance = Math.Max(Math.Abs(expected) * 0.005, 1e-6);
                if (Math.Abs(modelValue - expected) <= tolerance)
                {
                    scaleNote = $"unit={name} factor={factor:F4}";
                    return true;
                }
            }

            scaleNote = null;
            return false;
        }

        /// <summary>
        /// Explicit iso-extent precision override: the pre-layout calls use <paramref name="precisionOverride"/>
        /// if given, otherwise fall back to a reasonable default for the sheet's document units.
        /// </summary>
        private static int ResolveIsoPrecision(int? precisionOverride, Sheet sheet)
        {
            // An explicit precision from the options always wins over the unit-based default.
            if (precisionOverride.HasValue)
            {
                return precisionOverride.Value;
            }

            try
            {
                // Millimetre drawings get 0 decimal places; any error while reading the units is
                // swallowed.
                if (sheet?.Parent is DrawingDocument drawing
                    && drawing.UnitsOfMeasure?.LengthUnits == UnitsTypeEnum.kMillimeterLengthUnits)
                {
                    return 0;
                }
            }
            catch
            {
            }

            // Every other case, including a null sheet or a non-drawing parent, gets 1 decimal
            // place.
            return 1;
        }

        /// <summary>Applies the shared finishing touches to a dimension that passed value validation.</summary>
        private void FinalizeIsoDimension(LinearGeneralDimension dimension, Sheet sheet, int? precisionOverride)
        {
            // Throws ArgumentNullException for a null dimension; everything after that is
            // cosmetic.
            ArgumentNullException.ThrowIfNull(dimension);

            // Each cosmetic setting has its own try block, so a COM refusal of one does not skip
            // the others.
            try
            {
                dimension.ArrowheadsInside = true;
            }
            catch (COMException)
            {
            }

            try
            {
                dimension.ExtensionLineOneVisible = true;
                dimension.ExtensionLineTwoVisible = true;
            }
            catch (COMException)
            {
            }

            try
            {
                dimension.ShowAllExtensionLines();
            }
            catch (COMException)
            {
            }

            // Precision is applied before the text is centred, so centring works with the final
            // text.
            ApplyDimensionPrecisionOverride(dimension, ResolveIsoPrecision(precisionOverride, sheet));

            try
            {
                dimension.CenterText();
            }
            catch (COMException)
            {
            }
        }

        /// <summary>
        /// Computes the sheet position for an iso extent dimension text. The projected bounding rectangle's
        /// corners are taken from <paramref name="corners"/> (computed once per view). Each model axis gets
        /// its own projected direction and lane. The text is offset from the projected rectangle along the
        /// axis normal by an amount proportional to its lane, so projections of different axes cannot land
        /// on the same text area even when they point in the same direction.
        /// </summary>
        private static Inventor.Point2d CalculateTextOrigin(
            DrawingView drawingView, Inventor.Point2d pointOne, Inventor.Point2d pointTwo,
            Inventor.Point2d axisDir, int lane, ProjectedCorners corners, TransientGeometry tg)
        {
            // A zero-length direction, such as the zero vector that ProjectedAxisDir returns on
            // failure, cannot give a normal, so the text is placed 1.0 above the midpoint of the
            // two points.
            double len = Math.Sqrt(axisDir.X * axisDir.X + axisDir.Y * axisDir.Y);
            if (len < 1e-9)
            {
                return tg.CreatePoint2d(
                    (pointOne.X + pointTwo.X) / 2.0,
                    (pointOne.Y + pointTwo.Y) / 2.0 + 1.0);
            }

            // (ny, ux) is the unit direction rotated a quarter turn, (-dirY, dirX), which is the
            // normal along which the text is pushed away from the view.
            double nx = axisDir.X / len;
            double ny = -(axisDir.Y / len);
            double ux = nx;

            double midX = (pointOne.X + pointTwo.X) / 2.0;
            double midY = (pointOne.Y + pointTwo.Y) / 2.0;
            // The sign of the midpoint's offset from the view centre along the normal decides the
            // side: text goes on whichever side of the view the edges already lie.
            double signDot = (ny * (midX - drawingView.Center.X))
                           + (ux * (midY - drawingView.Center.Y));
            double sign = signDot >= 0 ? 1.0 : -1.0;

            // The eight projected range-box corners are projected onto the normal to find how far
            // the part reaches on each side.
            double maxProj = double.NegativeInfinity;
            double minProj = double.PositiveInfinity;
            foreach (Inventor.Point2d p in corners.Points)
            {
                double proj = (p.X * ny) + (p.Y * ux);
                if (proj > maxProj) maxProj = proj;
                if (proj < minProj) minProj = proj;
            }

            double midProj = (midX * ny) + (midY * ux);
            // The lane adds whole steps of 0.8 sheet units beyond the part's outline: lane 0 is
            // one step out, lane 2 is three.
            const double laneSpacing = 0.8;
            double laneOffset = laneSpacing + (laneSpacing * lane);
            double textProj = sign > 0 ? maxProj + laneOffset : minProj - laneOffset;
            double along = sign * (textProj - midProj);
            // The push from the midpoint is at least 1.0 sheet unit, so the text never lands on
            // the measured geometry even when the midpoint is already past the outline.
            if (along < 1.0)
            {
                along = 1.0;
            }

            double textX = midX + (sign * ny * along);
            double textY = midY + (sign * ux * along);

            // The final point is clamped to the view rectangle widened by 1.0 on each side, so
            // large lane offsets cannot send the text far from the view.
            const double margin = 1.0;
            textX = Math.Clamp(textX, drawingView.Left - margin, drawingView.Left + drawingView.Width + margin);
            textY = Math.Clamp(textY, drawingView.Top - drawingView.Height - margin, drawingView.Top + margin);

            return tg.CreatePoint2d(textX, textY);
        }

        /// <summary>
        /// Projects all eight corners of the model range box into sheet space once per view for
        /// CalculateTextOrigin. Corners are ordered with x outermost and z innermost, and a
        /// projection failure is not caught here.
        /// </summary>
        private ProjectedCorners ComputeProjectedCorners(DrawingView drawingView, Inventor.Box rangeBox)
        {
            var tg = m_host.InventorApp.TransientGeometry;
            var corners = new List<Inventor.Point2d>(8);
            var xs = new[] { rangeBox.MinPoint.X, rangeBox.MaxPoint.X };
            var ys = new[] { rangeBox.MinPoint.Y, rangeBox.MaxPoint.Y };
            var zs = new[] { rangeBox.MinPoint.Z, rangeBox.MaxPoint.Z };
            foreach (double x in xs)
            {
                foreach (double y in ys)
                {
                    foreach (double z in zs)
                    {
                        corners.Add(drawingView.ModelToSheetSpace(tg.CreatePoint(x, y, z)));
                    }
                }
            }
            return new ProjectedCorners(corners.ToArray());
        }

        /// <summary>
        /// Projects the model origin and a unit point on the axis and takes their sheet difference.
        /// The result is the axis's on-sheet direction, with a length set by the view scale.
        /// </summary>
        private Inventor.Point2d ProjectedAxisDir(DrawingView drawingView, int axis)
        {
            var tg = m_host.InventorApp.TransientGeometry;
            var origin = tg.CreatePoint(0, 0, 0);
            var unit = axis switch
            {
                0 => tg.CreatePoint(1, 0, 0),
                1 => tg.CreatePoint(0, 1, 0),
                _ => tg.CreatePoint(0, 0, 1),
            };
            try
            {
                Inventor.Point2d originOnSheet = drawingView.ModelToSheetSpace(origin);
                Inventor.Point2d unitOnSheet = drawingView.ModelToSheetSpace(unit);
                return tg.CreatePoint2d(unitOnSheet.X - originOnSheet.X, unitOnSheet.Y - originOnSheet.Y);
            }
            catch (Exception ex)
            {
                m_host.Log($"Iso extent: could not project axis {AxisName(axis)} direction for view '{drawingView.Name}'.", ex);
                // A failed projection returns a zero vector; CalculateTextOrigin's length check
                // then uses its fallback placement.
                return tg.CreatePoint2d(0.0, 0.0);
            }
        }

        /// <summary>
        /// Sorts the three model axes by their projected direction angle and assigns each a lane 0..2.
        /// Lane ordering is angular so that dimensions for axes that project to similar directions are
        /// pushed in visibly different directions when placing the text.
        /// </summary>
        private static int[] AssignLanes(Inventor.Point2d[] axisDirs)
        {
            // lanes is indexed by axis; order becomes the axes sorted by angle.
            var lanes = new int[3];
            var order = new[] { 0, 1, 2 };
            // Math.Atan2 gives angles from -pi to pi. Example: X at -30°, Y at 90° and Z at -150°
            // sort to Z, X, Y, so Z gets lane 0, X lane 1 and Y lane 2.
            System.Array.Sort(order, (a, b) =>
            {
                double angleA = Math.Atan2(axisDirs[a].Y, axisDirs[a].X);
                double angleB = Math.Atan2(axisDirs[b].Y, axisDirs[b].X);
                return angleA.CompareTo(angleB);
            });
            for (int i = 0; i < order.Length; i++)
            {
                lanes[order[i]] = i;
            }
            return lanes;
        }

        /// <summary>
        /// Gives the range box of the part or assembly a view shows. It returns false for a missing
        /// or suppressed reference, for other document types, or when no range box is available.
        /// </summary>
        private static bool TryGetReferencedModelBox(DrawingView drawingView, out Inventor.Box? rangeBox)
        {
            rangeBox = null;
            DocumentDescriptor? descriptor = drawingView.ReferencedDocumentDescriptor;
            if (descriptor == null || descriptor.ReferenceMissing || descriptor.ReferenceSuppressed)
            {
                return false;
            }

            // Only part and assembly documents expose a component definition with a range box;
            // anything else gives null.
            Inventor.Box? referencedRangeBox = descriptor.ReferencedDocument switch
            {
                PartDocument partDocument => partDocument.ComponentDefinition?.RangeBox,
                AssemblyDocument assemblyDocument => assemblyDocument.ComponentDefinition?.RangeBox,
                _ => null,
            };

            if (referencedRangeBox == null)
            {
                return false;
            }

            rangeBox = referencedRangeBox;
            return true;
        }

        /// <summary>
        /// Handler for the single Make drawing command. A missing host throws before the try block,
        /// so that error is not caught or shown in a message box.
        /// </summary>
        private void CreateDrawing()
        {
            if (m_host == null)
            {
                throw new InvalidOperationException("The Drawing module has not been initialized.");
            }

            try
            {
                // The button is remembered before any checks, so even a cancelled run counts as
                // the last used.
                RememberLastUsedMakeDrawingButton(MakeDrawingButtonInternalName);

                _Document? activeDocument = m_host.InventorApp.ActiveDocument;
                // When a drawing is already active, the command adds to that drawing through
                // AugmentDrawing instead of creating a new one.
                if (activeDocument is DrawingDocument adocDrawing)
                {
                    AugmentDrawing(adocDrawing);
                    return;
                }

                if (!IsSupportedDocument(activeDocument))
                {
                    MessageBox.Show(
                        "Make drawing is only available for part and assembly documents.",
                        DrawingPanelDisplayName,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                    return;
                }
                // The configuration is reloaded from m_configPath on every run, so changes saved
                // elsewhere take effect without a restart.
                DrawingModuleConfiguration configuration = DrawingConfigStore.Load(m_configPath);
                CategoryTemplateMapping defaultOptions = ResolveMakeOneDrawingDefaults(configuration);
                // The configured template is resolved and used to build the template list for the
                // dialog; a blank result falls back to the default template below.
                string? resolvedTemplatePath = ResolveTemplatePath(defaultOptions.TemplatePath);
                IReadOnlyList<string> templatePaths = GetDrawingTemplatePaths(resolvedTemplatePath);
                string? templatePath = string.IsNullOrWhiteSpace(resolvedTemplatePath)
                    ? GetDefaultDrawingTemplatePath()
                    : resolvedTemplatePath;

                if (string.IsNullOrWhiteSpace(templatePath))
                {
                    MessageBox.Show(
                        "Please select a drawing template on the Drawing tab in Configuration before using Make drawing.",
                        DrawingPanelDisplayName,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                    return;
                }

                // The template file must exist before the dialog opens, so the user is not asked
                // for options that cannot be used.
                if (!File.Exists(templatePath))
                {
                    MessageBox.Show(
                        $"The configured drawing template could not be found:\n{templatePath}",
                        DrawingPanelDisplayName,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                    return;
                }

                // A matching presentation document enables the presentation option in the dialog
                // and adds a progress step.
                var matchingPresentationDocumentPath = GetMatchingPresentationDocumentPath(activeDocument);
                bool isAssembly = activeDocument!.DocumentType == DocumentTypeEnum.kAssemblyDocumentObject;
                // Assemblies are always Generic; only parts are classified, which lets the dialog
                // show the options for that kind.
                var partKind = isAssembly ? PartDocumentKind.Generic : GetPartDocumentKind(activeDocument!);
                defaultOptions.TemplatePath = templatePath;
                MakeDrawingOptions? options = ShowMakeDrawingOptionsDialog(
                    !string.IsNullOrWhiteSpace(matchingPresentationDocumentPath),
                    templatePaths,
                    defaultOptions,
                    isAssembly,
                    false,
                    partKind,
                    null);

                // A null result means the user cancelled the dialog, and nothing is created.
                if (!options.HasValue)
                {
                    return;
                }

                // The dialog may have changed the template, so the choice is resolved and checked
                // again.
                templatePath = ResolveTemplatePath(options.Value.TemplatePath);

                if (string.IsNullOrWhiteSpace(templatePath) || !File.Exists(templatePath))
                {
                    MessageBox.Show(
                        $"The selected drawing template could not be found:\n{options.Value.TemplatePath}",
                        DrawingPanelDisplayName,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                    return;
                }

                int progressSteps = CountProgressSteps(
                    options.Value,
                    !string.IsNullOrWhiteSpace(matchingPresentationDocumentPath));
                // The progress screen exists only when ShowProgress is set; every use below is
                // null-safe.
                global::DrawingModule.UI.MakeDrawingProgressScreen? progressScreen = options.Value.ShowProgress
                    ? new global::DrawingModule.UI.MakeDrawingProgressScreen(progressSteps)
                    : null;

                try
                {
                    // Status bar failures are swallowed so a progress message can never abort the
                    // build.
                    Action<string> reportStatus = step =>
                    {
                        try { m_host.InventorApp.StatusBarText = step ?? string.Empty; } catch { }
                    };

                    if (progressScreen != null)
                    {
                        progressScreen.StatusCallback = reportStatus;
                        // The screen is owned by the Inventor main window and shown modeless, so
                        // the build runs on this thread while the screen stays on top.
                        progressScreen.Show(new MainWindowHandle(m_host.InventorApp.MainFrameHWND));
                        progressScreen.Refresh();
                    }

                    progressScreen?.ReportStep("Creating drawing document…");

                    // With a progress screen, each step goes to both the screen and the status
                    // bar; without one, only the status bar gets it.
                    CreateDrawingForDocument(
                        activeDocument,
                        templatePath,
                        options.Value,
                        matchingPresentationDocumentPath,
                        progressScreen != null
                            ? step => { progressScreen.ReportStep(step); reportStatus(step); }
                            : reportStatus,
                        options.Value.SheetSizeLabel,
                        options.Value.OrientationLabel);
                }
                finally
                {
                    // The progress screen is disposed even when the build throws; the exception
                    // then reaches the outer catch.
                    progressScreen?.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Any failure during the run is logged and shown to the user instead of being
                // passed back to Inventor.
                m_host.Log("Failed to create drawing from the configured template.", ex);
                MessageBox.Show(
                    $"Could not create drawing:\n{ex.Message}",
                    DrawingPanelDisplayName,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
            finally
            {
                // The status bar is always cleared at the end, whether the run succeeded, was
                // cancelled or failed.
                try { m_host.InventorApp.StatusBarText = string.Empty; } catch { }
            }
        }

        /// <summary>
        /// Handler for batch Make drawings. It works only from an assembly and lets the user choose
        /// components in a selection dialog before ProcessBatchDrawings runs.
        /// </summary>
        private void CreateBatchDrawings()
        {
            if (m_host == null)
            {
                throw new InvalidOperationException("The Drawing module has not been initialized.");
            }

            try
            {
                RememberLastUsedMakeDrawingButton(MakeDrawingsButtonInternalName);

                if (m_host.InventorApp.ActiveDocument is not AssemblyDocument rootAssemblyDocument)
                {
                    MessageBox.Show(
                        "Make drawings is only available for assembly documents.",
                        DrawingPanelDisplayName,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                    return;
                }

                DrawingModuleConfiguration configuration = DrawingConfigStore.Load(m_configPath);
                // Batch defaults come from the root assembly's configuration mapping and are built
                // before the dialog opens.
                MakeDrawingOptions defaultOptions = BuildDefaultBatchOptions(configuration, rootAssemblyDocument);

                // The selection dialog gets the folder of the configuration file as its base
                // directory, and the using statement disposes it when the method exits.
                using var mainDialog = new global::DrawingModule.UI.BatchDrawingSelectionDialog(
                    m_host.InventorApp,
                    rootAssemblyDocument,
                    configuration,
                    Path.GetDirectoryName(m_configPath));

                if (mainDialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }

                // An empty selection ends the command silently, with no log entry.
                var selectedDocuments = mainDialog.SelectedDocuments;
                if (selectedDocuments.Count == 0)
                {
                    return;
                }

                m_host.Log($"Batch drawing started for {selectedDocuments.Count} document(s).");

                // The progress dialog is shown modeless and owned by the Inventor main window,
                // then handed to ProcessBatchDrawings to report progress.
                var progressDialog = new global::DrawingModule.UI.BatchProgressDialog(m_host.InventorApp);
                progressDialog.StartPosition = FormStartPosition.CenterParent;
                progressDialog.Show(new MainWindowHandle(m_host.InventorApp.MainFrameHWND));

                ProcessBatchDrawings(selectedDocuments, defaultOptions, progressDialog, mainDialog.KeepDrawingsOpen);
            }
            catch (Exception ex)
            {
                m_host.Log("Failed to create drawings.", ex);
                MessageBox.Show(
                    $"Could not create drawings:\n{ex.Message}",
                    DrawingPanelDisplayName,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
            finally
            {
                try { m_host.InventorApp.StatusBarText = string.Empty; } catch { }
            }
        }

        /// <summary>
        /// Copies the configuration mapping for the document into MakeDrawingOptions. Arguments are
        /// positional, so their order must match the constructor exactly; swapping two bool fields
        /// would still compile.
        /// </summary>
        private MakeDrawingOptions BuildDefaultBatchOptions(
            DrawingModuleConfiguration configuration,
            AssemblyDocument assemblyDocument)
        {
            var mapping = ResolveDefaultsForDocument(configuration, assemblyDocument);

            // Every field is copied directly except the layout scale mode, which is parsed from
            // its stored string, and the drawing mode, which is always OneDrawingPerModelFile for
            // batch runs.
            return new MakeDrawingOptions(
                mapping.BaseViewShaded,
                mapping.CreateBaseView,
                mapping.CreateSideView,
                mapping.IsoViewShaded,
                mapping.CreateIsoView,
                mapping.PlacePartsList,
                mapping.AutoDimension,
                mapping.ModelDimensions,
                mapping.ApplyIsoExtentDimensions,
                mapping.ViewLabelVisibility,
                mapping.ShowProgress,
                mapping.MakeIndividualProfileViews,
                mapping.ProfilesHiddenLinesRemoved,
                mapping.ProfilesOverridePrecision,
                mapping.ProfilesPrecision,
                ParseScaleMode(mapping.LayoutScaleMode),
                mapping.CreatePresentationSheet,
                mapping.PresentationViewShaded,
                mapping.PresentationPartsList,
                mapping.LayoutSheetName,
                mapping.PresentationSheetName,
                mapping.TemplatePath,
                mapping.ProfilesBreakSymbolCount,
                mapping.ProfilesBreakGapMm,
                mapping.ProfilesBreakDisplayLevel,
                mapping.ProfilesBreakStructural,
                mapping.BreakView,
                mapping.BreakIsoView,
                mapping.PlaceSheetMetalViews,
                mapping.ShowFrontSideView,
                mapping.ShowFlatPatternView,
                mapping.SheetMetalHiddenLinesRemoved,
                mapping.MakeScaleBigger,
                mapping.PlaceOtherPartViews,
                mapping.OtherPartsShowFrontSideView,
                mapping.OtherPartsHiddenLinesRemoved,
                mapping.OtherPartsShowIsoView,
                mapping.OtherPartsIsoShaded,
                mapping.OtherPartsApplyIsoExtentDimensions,
                mapping.MakeOtherPartScaleBigger,
                mapping.PlaceAssemblyViews,
                mapping.AssemblyShowFrontSideView,
                mapping.AssemblyHiddenLinesRemoved,
                mapping.AssemblyShowIsoView,
                mapping.AssemblyIsoShaded,
                mapping.AssemblyApplyIsoExtentDimensions,
                mapping.MakeAssemblyScaleBigger,
                DrawingMode.OneDrawingPerModelFile,
                mapping.SheetSizeLabel,
                mapping.OrientationLabel);
        }

        /// <summary>
        /// A given document hint is checked instead of the active document. Null, or a host with no
        /// active document, gives false.
        /// </summary>
        private bool IsSupportedDocument(_Document? documentHint = null)
        {
            _Document? activeDocument = documentHint ?? m_host?.InventorApp.ActiveDocument;
            return activeDocument?.DocumentType == DocumentTypeEnum.kAssemblyDocumentObject
                       || activeDocument?.DocumentType == DocumentTypeEnum.kPartDocumentObject;
        }
    }
}
