/*
 * Dimension work for drawing views. It retrieves model dimensions into a view. It collects the
 * sheet dimensions that belong to a view or to a selection, centres their text and passes them to
 * a single Arrange call. It also sends each view to the extent-dimension routine that suits its
 * kind. A dimension belongs to a view when one of its geometry intents has a sheet point inside
 * the view's rectangle, and a walk up the geometry's Parent chain either reaches that same view or
 * finds no view at all. Inventor collections are indexed from 1. Failures are logged through
 * m_host and returned as a count of zero, not thrown.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Serialization;
using Inventor;
using PropertyTools.Modules;
#pragma warning disable IDISP007 // Don't dispose injected — host-owned services; double-disposing corrupts other modules' service references.

namespace DrawingModule;

public sealed partial class DrawingModule : IPropertyToolsModule, IDisposable
{
    /// <summary>
    /// Asks the sheet which general dimensions can be retrieved for the view, then retrieves all of
    /// them in one call. Returns the number placed. Returns 0 when nothing is retrievable, when
    /// Retrieve returns null, or when Retrieve throws.
    /// </summary>
    private int RetrieveModelDimensions(Inventor.DrawingView drawingView)
    {
        ArgumentNullException.ThrowIfNull(drawingView);
        var drawingDimensions = drawingView.Parent.DrawingDimensions;
        var retrievableDimensions = drawingDimensions.GeneralDimensions.GetRetrievableDimensions(drawingView);

        if (retrievableDimensions is null || retrievableDimensions.Count == 0)
        {
            m_host.Log($"Model Dimensions: no retrievable dimensions for view '{drawingView.Name}'.");
            return 0;
        }

        m_host.Log($"Model Dimensions: {retrievableDimensions.Count} retrievable dimension(s) for view '{drawingView.Name}'.");

        try
        {
            var dimensions = drawingDimensions.GeneralDimensions.Retrieve(drawingView, retrievableDimensions);
            if (dimensions is null)
            {
                return 0;
            }

            var linearCount = 0;
            var nonLinearCount = 0;
            // Inventor collections are indexed from 1, so the loop runs from 1 to Count inclusive.
            for (var index = 1; index <= dimensions.Count; index++)
            {
                if (dimensions[index] is LinearGeneralDimension)
                {
                    linearCount++;
                }
                else
                {
                    nonLinearCount++;
                }
            }

            // The linear and non-linear split is only logged when there is at least one non-linear
            // dimension. For example, 5 linear and 0 non-linear adds no second log line.
            if (nonLinearCount > 0)
            {
                m_host.Log($"Model Dimensions: placed {linearCount} linear and {nonLinearCount} non-linear dimension(s) for view '{drawingView.Name}'.");
            }

            // The returned count includes non-linear dimensions as well as linear ones.
            return dimensions.Count;
        }
        catch (Exception bulkException)
        {
            m_host.Log($"Model Dimensions: bulk retrieve failed for view '{drawingView.Name}'.", bulkException);
            return 0;
        }
    }

    /// <summary>
    /// Scans every general dimension on the sheet, not only this view's, and keeps those whose
    /// intents resolve to this view and that pass IsEligibleForArrange. The kept dimensions go to
    /// one Arrange call. An exception on any single dimension is counted and skipped, so one
    /// unreadable dimension does not stop the scan. The method returns the number arranged, or 0 if
    /// nothing qualified or Arrange failed.
    /// </summary>
    private int ArrangeDimensionsForView(Inventor.DrawingView drawingView)
    {
        ArgumentNullException.ThrowIfNull(drawingView);
        var sheet = drawingView.Parent;
        var generalDimensions = sheet.DrawingDimensions.GeneralDimensions;
        // Arrange takes an Inventor ObjectCollection, so the dimensions are gathered in a
        // transient collection rather than a List.
        var collection = m_host.InventorApp.TransientObjects.CreateObjectCollection();
        var eligibleCount = 0;
        var errorCount = 0;

        for (var index = 1; index <= generalDimensions.Count; index++)
        {
            try
            {
                var dimension = generalDimensions[index];
                if (!DimensionBelongsToView(dimension, drawingView))
                {
                    continue;
                }

                if (!IsEligibleForArrange(dimension))
                {
                    continue;
                }

                // Text is centred before Arrange runs. If Arrange then fails, the centring stays
                // in place.
                CenterDimensionText(dimension);
                collection.Add(dimension);
                eligibleCount++;
            }
            catch
            {
                errorCount++;
            }
        }

        if (errorCount > 0)
        {
            m_host.Log($"Model Dimensions: skipped {errorCount} dimension(s) that could not be read for view '{drawingView.Name}'.");
        }

        if (collection.Count == 0)
        {
            m_host.Log($"Model Dimensions: no eligible dimensions to arrange for view '{drawingView.Name}'.");
            return 0;
        }

        m_host.Log($"Model Dimensions: arranging {eligibleCount} eligible dimension(s) for view '{drawingView.Name}'.");

        try
        {
            sheet.DrawingDimensions.Arrange(collection);
            return collection.Count;
        }
        catch (Exception ex)
        {
            m_host.Log($"Model Dimensions: Arrange() failed for view '{drawingView.Name}'.", ex);
            return 0;
        }
    }

    /// <summary>
    /// Works like the per-view version, but on a caller-supplied list such as the one from
    /// GetSelectedDimensions. It does no view-membership check. An empty or fully ineligible list
    /// returns 0 without writing a log entry.
    /// </summary>
    private int ArrangeDimensionsOnSheet(
        Inventor.Sheet sheet,
        List<Inventor.GeneralDimension> dimensions)
    {
        ArgumentNullException.ThrowIfNull(sheet);
        ArgumentNullException.ThrowIfNull(dimensions);

        var collection = m_host.InventorApp.TransientObjects.CreateObjectCollection();
        foreach (var dimension in dimensions)
        {
            if (IsEligibleForArrange(dimension))
            {
                CenterDimensionText(dimension);
                collection.Add(dimension);
            }
        }

        if (collection.Count == 0)
        {
            return 0;
        }

        try
        {
            sheet.DrawingDimensions.Arrange(collection);
            return collection.Count;
        }
        catch (Exception ex)
        {
            m_host.Log("Model Dimensions: Arrange() failed for selected dimensions.", ex);
            return 0;
        }
    }

    /// <summary>
    /// Keeps only the GeneralDimension entries of the selection, in selection order, and ignores
    /// every other selected entity. Returns an empty list when no dimension is selected.
    /// </summary>
    private static List<Inventor.GeneralDimension> GetSelectedDimensions(Inventor.SelectSet selectSet)
    {
        ArgumentNullException.ThrowIfNull(selectSet);

        var dimensions = new List<Inventor.GeneralDimension>();
        for (int index = 1; index <= selectSet.Count; index++)
        {
            if (selectSet[index] is Inventor.GeneralDimension dimension)
            {
                dimensions.Add(dimension);
            }
        }

        return dimensions;
    }

    /// <summary>
    /// Verifies the dimension's intents actually live in <paramref name="expectedView"/>'s view-body, not
    /// just inside its sheet.
    /// </summary>
    private static bool DimensionBelongsToView(Inventor.GeneralDimension dimension, Inventor.DrawingView expectedView)
    {
        if (dimension == null || expectedView == null)
        {
            return false;
        }

        // For a linear dimension, one intent inside the view is enough. A dimension running from
        // this view to geometry in another view is therefore treated as belonging to both views.
        if (dimension is Inventor.LinearGeneralDimension linear)
        {
            return
                GeometryIntentBelongsToView(linear.IntentOne, expectedView) ||
                GeometryIntentBelongsToView(linear.IntentTwo, expectedView);
        }

        // Angular / radial / diameter dims may carry more than two anchors; walk whatever
        // intents are exposed and accept the dim if any non-null one resolves into the target
        // view.
        return TryIntentBelongsToView(dimension, "IntentOne", expectedView)
            || TryIntentBelongsToView(dimension, "IntentTwo", expectedView)
            || TryIntentBelongsToView(dimension, "IntentThree", expectedView);
    }

    /// <summary>
    /// Reads the named intent through late binding. A missing property, a read that throws, or a
    /// value that is not a GeometryIntent all give false. Only the three listed names are
    /// recognised; any other name gives null and so false.
    /// </summary>
    private static bool TryIntentBelongsToView(object dimension, string intentPropertyName, Inventor.DrawingView expectedView)
    {
        try
        {
            object? raw = intentPropertyName switch
            {
                "IntentOne" => ((dynamic)dimension).IntentOne,
                "IntentTwo" => ((dynamic)dimension).IntentTwo,
                "IntentThree" => ((dynamic)dimension).IntentThree,
                _ => null
            };
            return raw is Inventor.GeometryIntent intent
                && GeometryIntentBelongsToView(intent, expectedView);
        }
        catch
        {
            return false;
        }
    }

    private static bool GeometryIntentBelongsToView(Inventor.GeometryIntent geometryIntent, Inventor.DrawingView expectedView)
    {
        if (geometryIntent?.PointOnSheet == null || expectedView == null)
        {
            return false;
        }

        // Position is the centre of the view, so the rectangle is the centre plus or minus half
        // the width and height. For example, a view at (10, 8) with width 6 and height 4 spans x 7
        // to 13 and y 6 to 10. A point at (14, 9) is rejected. Points on the edge are accepted.
        var minX = expectedView.Position.X - (expectedView.Width / 2.0);
        var maxX = expectedView.Position.X + (expectedView.Width / 2.0);
        var minY = expectedView.Position.Y - (expectedView.Height / 2.0);
        var maxY = expectedView.Position.Y + (expectedView.Height / 2.0);
        var point = geometryIntent.PointOnSheet;

        if (point.X < minX || point.X > maxX || point.Y < minY || point.Y > maxY)
        {
            return false;
        }

        // Walk the geometry's Parent chain up to 10 hops looking for the owning DrawingView.
        // If the geometry itself cannot be read, the in-view-rect check above decides; if a
        // Parent access throws, the intent is treated as not belonging to this view.
        object? geometry;
        try
        {
            geometry = geometryIntent.Geometry;
        }
        catch
        {
            // When the geometry cannot be read, the rectangle test above is the only test, and it
            // has already passed.
            return true;
        }

        // If no DrawingView turns up within 10 hops, or a Parent is null, the loop ends and the
        // rectangle test decides.
        for (int hop = 0; hop < 10 && geometry is not null; hop++)
        {
            if (geometry is Inventor.DrawingView view)
            {
                // Finding an owning view settles membership both ways. Geometry whose owner is a
                // different view is rejected even when it lies inside this view's rectangle, for
                // example where views overlap.
                return SameComObject(view, expectedView);
            }

            try
            {
                geometry = ((dynamic)geometry).Parent;
            }
            catch
            {
                return false;
            }
        }

        return true;
    }

    private static bool IsEligibleForArrange(Inventor.GeneralDimension dimension)
    {
        if (dimension == null)
        {
            return false;
        }

        // Only attached dimensions are arranged; dimensions without an Attached
        // property are included.
        try
        {
            var d = (dynamic)dimension;
            // Any exception from this read, not only a missing property, lands in the catch below,
            // and the dimension is then included.
            if (!d.Attached)
            {
                return false;
            }
        }
        catch
        {
            // Unknown dimension subtype without Attached — fall through to "include".
        }

        return true;
    }

    /// <summary>
    /// Calls CenterText through late binding and swallows any failure, so this method never throws.
    /// </summary>
    private static void CenterDimensionText(Inventor.GeneralDimension dimension)
    {
        try
        {
            ((dynamic)dimension).CenterText();
        }
        catch
        {
            // Not every dimension kind supports CenterText; the dimension is still
            // included in the Arrange() batch.
        }
    }

    /// <summary>
    /// Runs three tests in order: the same reference, then matching InternalName read through late
    /// binding, then Equals. Two separate wrappers for one view can fail the reference test but
    /// still match on InternalName. A mismatched InternalName does not return false; the check
    /// moves on to Equals.
    /// </summary>
    private static bool SameComObject(object firstObject, object secondObject)
    {
        if (ReferenceEquals(firstObject, secondObject))
        {
            return true;
        }

        try
        {
            dynamic first = firstObject;
            dynamic second = secondObject;
            if (first.InternalName == second.InternalName)
            {
                return true;
            }
        }
        catch
        {
            // Fall back to .Equals() below.
        }

        try
        {
            return firstObject.Equals(secondObject);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Sends each non-null view down one of three paths. Isometric or angled views get axis extent
    /// dimensions, or are skipped when allowIsoDimensions is false. Views with break operations get
    /// broken-orthographic extents. All other views get outer dimensions. Views whose helper
    /// returns false are collected, logged and reported in one message box. An isometric view is
    /// also collected when its helper throws.
    /// </summary>
    private void ApplyExtentDimensions(IEnumerable<Inventor.DrawingView> drawingViews, int? precisionOverride = null, bool allowIsoDimensions = true, bool quiet = false)
    {
        ArgumentNullException.ThrowIfNull(drawingViews);

        var appliedCount = 0;
        var failedViewNames = new List<string>();
        foreach (var drawingView in drawingViews)
        {
            if (drawingView == null)
            {
                continue;
            }

            if (IsIsoOrAngledView(drawingView))
            {
                if (!allowIsoDimensions)
                {
                    m_host.Log($"Extent Dimension: isometric view '{drawingView.Name}' skipped (iso dimensions disabled).");
                    // A skipped isometric view still counts as handled, so it does not trigger the
                    // "no eligible views" log.
                    appliedCount++;
                    continue;
                }

                try
                {
                    if (!TryAddIsoAxisExtentDimensions(drawingView, precisionOverride))
                    {
                        failedViewNames.Add(drawingView.Name);
                    }
                }
                catch (Exception ex)
                {
                    m_host.Log($"Isometric Extent Dimension failed unexpectedly for view '{drawingView.Name}'.", ex);
                    failedViewNames.Add(drawingView.Name);
                }

                appliedCount++;
                continue;
            }

            try
            {
                if (drawingView.BreakOperations.Count > 0)
                {
                    if (!TryAddBrokenOrthographicExtentDimensions(drawingView, precisionOverride))
                    {
                        failedViewNames.Add(drawingView.Name);
                    }
                }
                else
                {
                    // This call's result is not checked, and an exception on this path is only
                    // logged below. The view is not added to the failed list.
                    TryAddOuterDimensions(drawingView, precisionOverride);
                }
            }
            catch (Exception ex)
            {
                m_host.Log($"Extent Dimension failed unexpectedly for view '{drawingView.Name}'.", ex);
            }

            // Every non-null view is counted, whether it succeeded or not. appliedCount is
            // therefore zero only when the input is empty or contains only nulls.
            appliedCount++;
        }

        if (failedViewNames.Count > 0)
        {
            m_host.Log($"Extent Dimension could not confidently auto-dimension {failedViewNames.Count} view(s): {string.Join(", ", failedViewNames)}.");
            // quiet suppresses only the message box; the log line is always written. At most one
            // box is shown per call, however many views failed.
            if (!quiet)
            {
                MessageBox.Show(
                    "Can not create dimensions.",
                    ExtentDimensionButtonLabel,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            }
        }

        if (appliedCount == 0)
        {
            m_host.Log("Extent Dimension skipped because no eligible drawing views were provided.");
        }
    }

    /// <summary>
    /// A null Camera gives a null comparison, which is false. An exception while reading the camera
    /// also gives false.
    /// </summary>
    private static bool IsIsometricView(Inventor.DrawingView drawingView)
    {
        ArgumentNullException.ThrowIfNull(drawingView);

        try
        {
            // Only the top-left isometric orientation counts as isometric here.
            return drawingView.Camera?.ViewOrientationType == Inventor.ViewOrientationTypeEnum.kIsoTopLeftViewOrientation;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Keeps only the DrawingView entries of the selection, in selection order. Returns an empty
    /// list when no view is selected.
    /// </summary>
    private static List<Inventor.DrawingView> GetSelectedDrawingViews(Inventor.SelectSet selectSet)
    {
        ArgumentNullException.ThrowIfNull(selectSet);

        var drawingViews = new List<Inventor.DrawingView>();
        for (int index = 1; index <= selectSet.Count; index++)
        {
            if (selectSet[index] is Inventor.DrawingView drawingView)
            {
                drawingViews.Add(drawingView);
            }
        }

        return drawingViews;
    }

    /// <summary>
    /// Ignores tangent-edge curves. It picks the vertical segment whose X midpoint is furthest
    /// left, where vertical means the start and end X differ by less than 0.01. For example,
    /// segments with midpoints at X 3.2 and 1.5 give the 1.5 segment. On a tie the first one found
    /// is kept, because the comparison is strict.
    /// </summary>
    private static Inventor.DrawingCurveSegment GetBestSegmentFromOccurrences(List<Inventor.DrawingCurve> occurrenceCurves)
    {
        ArgumentNullException.ThrowIfNull(occurrenceCurves);

        Inventor.DrawingCurveSegment? vertical = null;
        var minX = double.PositiveInfinity;

        // Prefer the leftmost vertical segment across occurrences.
        foreach (var curve in occurrenceCurves)
        {
            if (curve.EdgeType == Inventor.DrawingEdgeTypeEnum.kTangentEdge)
            {
                continue;
            }

            foreach (Inventor.DrawingCurveSegment seg in curve.Segments)
            {
                if (Math.Abs(seg.EndPoint.X - seg.StartPoint.X) < 0.01)
                {
                    var midX = (seg.StartPoint.X + seg.EndPoint.X) / 2.0;
                    if (midX < minX)
                    {
                        minX = midX;
                        vertical = seg;
                    }
                }
            }
        }

        if (vertical != null)
        {
            return vertical;
        }

        // Fallback: first non-tangent segment across occurrences.
        foreach (var curve in occurrenceCurves)
        {
            if (curve.EdgeType == Inventor.DrawingEdgeTypeEnum.kTangentEdge)
            {
                continue;
            }

            foreach (Inventor.DrawingCurveSegment seg in curve.Segments)
            {
                return seg;
            }
        }

        // Returns null when the list is empty or every curve is tangent or has no segments, even
        // though the return type is non-nullable.
        return null!;
    }
}
