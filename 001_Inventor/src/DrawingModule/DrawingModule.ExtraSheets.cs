/*
 * Builds extra drawing sheets from the model behind a drawing and from the visible rows of the
 * first sheet that carries a parts list. Each sheet builder resolves its items, either a caller's
 * override list or a parts-list scan that keeps one entry per file, sorted by position. It then
 * creates numbered sheets in a loop. Every sheet gets an isometric view of the assembly, when
 * there is one, reserved at the bottom-left. The remaining area is filled by a column/row grid,
 * and the grid placer returns the index of the next item still to place, which drives the loop.
 * FormatScaleNotation turns a numeric view scale into a ratio string independently of the sheet
 * builders.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Inventor;
using System.Windows.Forms;
using PropertyTools.Modules;
using DrawingModule.UI;

namespace DrawingModule
{
    public sealed partial class DrawingModule : IPropertyToolsModule, IDisposable
    {
        // ── Orphan parts sheet ────────────────────────────────────────────────────

        private void TryCreateOtherPartsSheet(DrawingDocument drawingDocument, _Document modelDocument, DrawingScaleModeOption scaleMode, bool showFrontSideView, bool hiddenLinesRemoved, bool showIsoView, bool isoShaded, bool makeScaleBigger, bool applyIsoExtentDimensions, IReadOnlyList<OtherPartInfo>? otherPartsOverride = null)
        {
            ArgumentNullException.ThrowIfNull(drawingDocument);
            ArgumentNullException.ThrowIfNull(modelDocument);

            // Only an assembly qualifies, because every sheet's isometric overview is taken from
            // this assembly; for a part model the method logs and returns without creating
            // anything.
            AssemblyDocument? assemblyDocument = modelDocument as AssemblyDocument;
            if (assemblyDocument == null)
            {
                m_host.Log("Other parts sheet skipped because the active document is not an assembly.");
                return;
            }

            // The parts list is the only source of candidates, so a drawing with no parts list on
            // any sheet produces no sheet, even when an override list is supplied.
            Sheet? sheetWithBom = FindSheetWithPartsList(drawingDocument);
            if (sheetWithBom == null)
            {
                m_host.Log("Other parts sheet skipped because no sheet with a parts list was found.");
                return;
            }

            // An override list skips the parts-list scan entirely; ToList makes a separate List,
            // so the loop below indexes its own copy.
            List<OtherPartInfo>? other = otherPartsOverride?.ToList()
                                         ?? CollectOtherParts(drawingDocument, sheetWithBom);

            if (other.Count == 0)
            {
                m_host.Log("Other parts sheet skipped because no remaining non-profile, non-sheet metal parts were found in the parts list.");
                return;
            }

            // Grid views use hidden-line-removed or hidden-line style, while the isometric view is
            // shaded or hidden-line-removed; the two flags are independent.
            DrawingViewStyleEnum viewStyle = hiddenLinesRemoved
                ? DrawingViewStyleEnum.kHiddenLineRemovedDrawingViewStyle
                : DrawingViewStyleEnum.kHiddenLineDrawingViewStyle;
            DrawingViewStyleEnum isoStyle = isoShaded
                ? DrawingViewStyleEnum.kShadedDrawingViewStyle
                : DrawingViewStyleEnum.kHiddenLineRemovedDrawingViewStyle;

            // Each pass of the loop creates exactly one sheet and moves index forward by at least
            // one, so the loop ends after at most other.Count sheets.
            int sheetCounter = 1;
            int index = 0;

            while (index < other.Count)
            {
                // Sheet names run "Other parts", "Other parts 2", "Other parts 3", and so on, by
                // sheetCounter.
                Sheet partsSheet = CreateEmptyProfilesSheet(drawingDocument, sheetCounter == 1 ? "Other parts" : $"{"Other parts"} {sheetCounter}");
                ActivateSheet(partsSheet);

                LayoutBounds layoutBounds = GetLayoutBounds(partsSheet);
                // The margin scales with the sheet's shorter side, so it stays proportionate on
                // both portrait and landscape layouts.
                double margin = Math.Min(layoutBounds.Width, layoutBounds.Height) * LayoutMarginFactor;

                // Add isometric view at bottom-left of sheet first, so we can reserve its space.
                DrawingView? isoView = AddProfilesAssemblyIsoView(partsSheet, assemblyDocument, layoutBounds, margin, isoStyle);

                // Compute the remaining area for the other parts, excluding the iso view.
                LayoutBounds areaBounds = GetProfilesAreaBounds(partsSheet, layoutBounds, margin, isoView);

                // Reserve the area taken by the iso view (from the left edge and bottom of the sheet up to the iso view's top-right corner plus margin).
                LayoutBounds isoReserved = isoView != null
                    ? new LayoutBounds(
                        left:   layoutBounds.Left,
                        top:    isoView.Center.Y + isoView.Height / 2d + margin,
                        right:  isoView.Center.X + isoView.Width  / 2d + margin,
                        bottom: layoutBounds.Bottom)
                    : new LayoutBounds(layoutBounds.Left, layoutBounds.Bottom, layoutBounds.Left, layoutBounds.Bottom);

                // Returns the index of the first part not placed; everything from index up to
                // nextIndex - 1 is now on this sheet.
                int nextIndex = PlaceOtherPartViewsOnSheet(drawingDocument, partsSheet, other, index,
                    layoutBounds, areaBounds, isoReserved, viewStyle, isoStyle, scaleMode, showFrontSideView, showIsoView, makeScaleBigger,
                    applyIsoExtentDimensions);
                // No progress means the part at index fit in no grid on a fresh sheet; it is
                // dropped so the loop cannot repeat the same failing part forever.
                if (nextIndex == index)
                {
                    m_host.Log($"Other part '{other[index].Label}': could not be placed on any sheet — skipping.");
                    ++index;
                }
                else
                {
                    index = nextIndex;
                }

                if (isoView != null)
                {
                    // The isometric view's label is hidden once per sheet, after the grid has been
                    // placed.
                    ApplyViewLabelVisibility(isoView, showLabels: false);
                }

                m_host.Log($"Other parts sheet '{partsSheet.Name}' created successfully.");
                ++sheetCounter;
            }
        }

        /// <summary>
        /// Scans the supplied drawing sheet's PartsLists (read-only) and collects the visible parts
        /// that are neither profiles nor sheet metal, ordered by their position number.
        /// </summary>
        private List<OtherPartInfo> CollectOtherParts(DrawingDocument drawingDocument, Sheet sourceSheet)
        {
            ArgumentNullException.ThrowIfNull(drawingDocument);
            ArgumentNullException.ThrowIfNull(sourceSheet);

            // Collect candidates — exclude profiles and sheet metal parts.
            Dictionary<string, OtherPartInfo> candidates = new(StringComparer.OrdinalIgnoreCase);

            // Every parts list on the sheet is scanned, so a part shown in several lists or rows
            // is seen several times and deduplicated below.
            foreach (PartsList sourceList in sourceSheet.PartsLists.Cast<PartsList>())
            {
                foreach (PartsListRow row in sourceList.PartsListRows)
                {
                    // Hidden rows are ignored, so only parts visible in the parts list end up on
                    // the generated sheets.
                    if (!row.Visible)
                    {
                        continue;
                    }

                    // The row resolver returns null for rows without a qualifying part, which also
                    // fails this type pattern and skips the row.
                    if (TryGetOtherPartFromPartsListRow(row) is not PartDocument partDocument)
                    {
                        continue;
                    }

                    string fullFileName = partDocument.FullFileName;

                    // Keys compare case-insensitively on the full file name, so the first visible
                    // row for a file fixes its position label, and later rows for the same file
                    // are ignored.
                    if (!candidates.ContainsKey(fullFileName))
                    {
                        string position = GetProfilePartPosition(drawingDocument, (Document)partDocument);
                        // The label is "Pos " plus the drawing position text, for example "Pos
                        // 12"; the same label is used for sorting and in log messages.
                        candidates[fullFileName] = new OtherPartInfo(partDocument, "Pos " + position);
                    }
                }
            }

            // Primary order is whatever TryParsePositionNumber derives from the label; equal keys
            // fall back to a case-insensitive comparison of the label text, which keeps the order
            // deterministic.
            return candidates.Values
                             .OrderBy(p => TryParsePositionNumber(p.Label))
                             .ThenBy(p => p.Label, StringComparer.OrdinalIgnoreCase)
                             .ToList();
        }

        /// <summary>
        /// Works like CollectOtherParts but keeps rows that resolve to sub-assembly documents; it
        /// applies no further filtering, and the same file-name dedup and position ordering apply.
        /// </summary>
        private List<OtherAssemblyInfo> CollectAssemblyParts(DrawingDocument drawingDocument, Sheet sourceSheet)
        {
            ArgumentNullException.ThrowIfNull(drawingDocument);
            ArgumentNullException.ThrowIfNull(sourceSheet);

            Dictionary<string, OtherAssemblyInfo> candidates = new(StringComparer.OrdinalIgnoreCase);

            foreach (PartsList sourceList in sourceSheet.PartsLists.Cast<PartsList>())
            {
                foreach (PartsListRow row in sourceList.PartsListRows)
                {
                    if (!row.Visible)
                    {
                        continue;
                    }

                    if (TryGetAssemblyFromPartsListRow(row) is not AssemblyDocument assemblyDocument)
                    {
                        continue;
                    }

                    string fullFileName = assemblyDocument.FullFileName;

                    if (!candidates.ContainsKey(fullFileName))
                    {
                        string position = GetProfilePartPosition(drawingDocument, (Document)assemblyDocument);
                        candidates[fullFileName] = new OtherAssemblyInfo(assemblyDocument, "Pos " + position);
                    }
                }
            }

            return candidates.Values
                             .OrderBy(a => TryParsePositionNumber(a.Label))
                             .ThenBy(a => a.Label, StringComparer.OrdinalIgnoreCase)
                             .ToList();
        }

        /// <summary>
        /// Returns the first part definition, across the row's referenced BOM rows, that passes
        /// every filter below, or null when none does or inspection fails.
        /// </summary>
        private PartDocument? TryGetOtherPartFromPartsListRow(PartsListRow row)
        {
            ArgumentNullException.ThrowIfNull(row);

            try
            {
                ObjectsEnumerator referencedRows = row.ReferencedRows;

                // Inventor collections are 1-based, so the loop runs from 1 to Count inclusive.
                for (int referenceIndex = 1; referenceIndex <= referencedRows.Count; ++referenceIndex)
                {
                    // Only references that are DrawingBOMRow objects carry a BOM row; other
                    // reference types are passed over.
                    if (referencedRows[referenceIndex] is not DrawingBOMRow drawingBomRow)
                    {
                        continue;
                    }

                    BOMRow bomRow = drawingBomRow.BOMRow;

                    if (bomRow == null)
                    {
                        continue;
                    }

                    ComponentDefinitionsEnumerator componentDefinitions = bomRow.ComponentDefinitions;

                    // A row can reference several component definitions; the first that is a
                    // PartDocument and passes every filter wins.
                    for (int definitionIndex = 1; definitionIndex <= componentDefinitions.Count; ++definitionIndex)
                    {
                        // The per-definition try means one definition that throws is logged and
                        // skipped while the remaining definitions are still checked.
                        try
                        {
                            if (componentDefinitions[definitionIndex].Document is not PartDocument partDocument)
                            {
                                continue;
                            }

                            // Sheet metal parts are excluded from the Other parts sheet.
                            if (partDocument.SubType == "{9C464203-9BAE-11D3-8BAD-0060B0CE6BB4}")
                            {
                                continue;
                            }

                            // Files that IsSupportedPartFile rejects are left out even though they
                            // are part documents.
                            if (!IsSupportedPartFile(partDocument.FullFileName))
                            {
                                continue;
                            }

                            // Any part whose G_L custom property returns a non-null value is left
                            // out of this sheet.
                            if (GetCustomPropertyValue(partDocument, "G_L") != null)
                            {
                                continue;
                            }

                            return partDocument;
                        }
                        catch (Exception exception)
                        {
                            m_host.Log("Other part lookup failed.", exception);
                        }
                    }
                }
            }
            catch (COMException exception)
            {
                m_host.Log("Other parts list row inspection failed.", exception);
            }

            return null;
        }

        /// <summary>
        /// Returns the first component definition of the row whose document is an assembly, or
        /// null; unlike the part resolver, it applies no subtype, file or property filters.
        /// </summary>
        private AssemblyDocument? TryGetAssemblyFromPartsListRow(PartsListRow row)
        {
            ArgumentNullException.ThrowIfNull(row);

            try
            {
                ObjectsEnumerator referencedRows = row.ReferencedRows;

                for (int referenceIndex = 1; referenceIndex <= referencedRows.Count; ++referenceIndex)
                {
                    if (referencedRows[referenceIndex] is not DrawingBOMRow drawingBomRow)
                    {
                        continue;
                    }

                    BOMRow bomRow = drawingBomRow.BOMRow;

                    if (bomRow == null)
                    {
                        continue;
                    }

                    ComponentDefinitionsEnumerator componentDefinitions = bomRow.ComponentDefinitions;

                    for (int definitionIndex = 1; definitionIndex <= componentDefinitions.Count; ++definitionIndex)
                    {
                        // A definition whose document access throws is logged, and the scan
                        // continues with the next definition.
                        try
                        {
                            if (componentDefinitions[definitionIndex].Document is not AssemblyDocument assemblyDocument)
                            {
                                continue;
                            }

                            return assemblyDocument;
                        }
                        catch (Exception exception)
                        {
                            m_host.Log("Assembly part lookup failed.", exception);
                        }
                    }
                }
            }
            catch (COMException exception)
            {
                m_host.Log("Assembly parts list row inspection failed.", exception);
            }

            return null;
        }

        /// <summary>
        /// Places as many parts as fit, starting at startIndex, and returns the index after the
        /// last one placed; it returns startIndex unchanged when none fit or none remain.
        /// </summary>
        private int PlaceOtherPartViewsOnSheet(DrawingDocument drawingDocument, Sheet sheet, IReadOnlyList<OtherPartInfo> parts, int startIndex, LayoutBounds layoutBounds, LayoutBounds areaBounds, LayoutBounds isoReserved, DrawingViewStyleEnum viewStyle, DrawingViewStyleEnum isoStyle, DrawingScaleModeOption scaleMode, bool showFrontSideView, bool showIsoView, bool makeScaleBigger, bool applyIsoExtentDimensions)
        {
            ArgumentNullException.ThrowIfNull(drawingDocument);
            ArgumentNullException.ThrowIfNull(sheet);
            ArgumentNullException.ThrowIfNull(parts);

            // Nothing is left to place, so it returns startIndex unchanged.
            if (startIndex >= parts.Count)
            {
                return startIndex;
            }

            int totalRemaining = parts.Count - startIndex;

            // Total grid cells = columns × rows; fill row-by-row so consecutive parts are adjacent.
            double titleBlockWidth = GetTitleBlockWidth(sheet);
            // Column width targets the title block width, or half the layout width when that width
            // is not positive. Example: a layout width of 400 with a title block of 180 gives
            // floor(400 / 180) = 2 columns at most.
            double pairTargetWidth = titleBlockWidth > 0d ? titleBlockWidth : (layoutBounds.Width / 2d);
            int maxColumns = Math.Max(1, (int)Math.Floor(layoutBounds.Width / pairTargetWidth));

            m_host.Log($"PlaceOtherPartViews: layoutBounds W={layoutBounds.Width:F1} H={layoutBounds.Height:F1} pairTargetWidth={pairTargetWidth:F1} remainingCount={totalRemaining}");

            // It tries the widest grid first and narrows one column at a time, but it drops to
            // fewer columns only when not even the first part fits.
            for (int columns = Math.Min(maxColumns, totalRemaining); columns >= 1; --columns)
            {
                // Rows are capped at one per 4 units of area height. Example: height 20 gives at
                // most 5 rows. With 5 parts in 2 columns, rows = min(ceil(5 / 2), 5) = 3, and each
                // cell is 200 by 20 / 3, about 6.67.
                int maxRows     = Math.Max(1, (int)Math.Floor(areaBounds.Height / MinimumProfileRowHeight));
                int rows        = Math.Min((int)Math.Ceiling((double)totalRemaining / columns), maxRows);
                double cellWidth  = layoutBounds.Width  / columns;
                double cellHeight = areaBounds.Height   / rows;

                // A zero or negative cell size, for example when the area has no height, cannot
                // hold a view, so that column count is skipped.
                if (cellWidth <= 0d || cellHeight <= 0d)
                {
                    continue;
                }

                // Padding is a fraction of the smaller cell side, capped at 10 percent of that
                // side, and never negative.
                double cellPadding = Math.Min(cellWidth, cellHeight) * ProfileGridCellPaddingFactor;
                cellPadding = Math.Min(cellPadding, Math.Min(cellWidth, cellHeight) * 0.1d);
                cellPadding = Math.Max(cellPadding, 0d);

                m_host.Log($"PlaceOtherPartViews: trying columns={columns} rows={rows} cellWidth={cellWidth:F1} cellHeight={cellHeight:F1}");

                int placedCount = 0;

                for (int index = startIndex; index < parts.Count; ++index)
                {
                    // Items fill the grid row by row, from the top-left. Example: with 2 columns,
                    // local index 3 lands in row 1 and column 1.
                    int local       = index - startIndex;
                    int rowIdx      = local / columns;
                    int columnIdx   = local % columns;

                    // Items beyond rows × columns do not fit on this sheet; they are left for the
                    // next sheet through the returned index.
                    if (rowIdx >= rows)
                    {
                        break;
                    }

                    double left     = layoutBounds.Left   + (columnIdx     * cellWidth)  + cellPadding;
                    double right    = layoutBounds.Left   + ((columnIdx+1) * cellWidth)  - cellPadding;
                    // Rows grow downward from the top of the area, so top is always above bottom;
                    // padding shrinks the cell on all four sides.
                    double top      = areaBounds.Top      - (rowIdx   * cellHeight) - cellPadding;
                    double bottom   = areaBounds.Top      - ((rowIdx+1) * cellHeight) + cellPadding;

                    // Avoid placing views in the leftmost column if they would overlap the isometric view.
                    if (bottom < isoReserved.Top && top > isoReserved.Bottom && columnIdx == 0)
                    {
                        left = Math.Max(left, isoReserved.Right + cellPadding);
                    }

                    ProfileGridCell cell = new(left, right, top, bottom);

                    // The last flag tells the view-group placer whether this is a one-column
                    // attempt. A failed placement ends this pass, keeping the parts on the sheet
                    // contiguous in position order.
                    if (!TryPlaceSingleOtherViewGroup(drawingDocument, sheet, (_Document)parts[index].PartDocument, parts[index].Label, cell, viewStyle, isoStyle, scaleMode, columns == 1, showFrontSideView, showIsoView, makeScaleBigger, applyIsoExtentDimensions))
                    {
                        break;
                    }

                    ++placedCount;
                }

                // Any success returns at once, so a partly filled grid is kept and the remaining
                // parts go to later sheets.
                if (placedCount > 0)
                {
                    return startIndex + placedCount;
                }
            }

            m_host.Log("PlaceOtherPartViews: no column count fit — will continue on next sheet.");
            return startIndex;
        }

        /// <summary>
        /// Mirrors PlaceOtherPartViewsOnSheet for sub-assemblies: the same widest-first column
        /// search, the same row cap, padding and isometric-view avoidance, and the same return
        /// value.
        /// </summary>
        private int PlaceAssemblyViewsOnSheet(DrawingDocument drawingDocument, Sheet sheet, IReadOnlyList<OtherAssemblyInfo> assemblies, int startIndex, LayoutBounds layoutBounds, LayoutBounds areaBounds, LayoutBounds isoReserved, DrawingViewStyleEnum viewStyle, DrawingViewStyleEnum isoStyle, DrawingScaleModeOption scaleMode, bool showFrontSideView, bool showIsoView, bool makeScaleBigger, bool applyIsoExtentDimensions)
        {
            ArgumentNullException.ThrowIfNull(drawingDocument);
            ArgumentNullException.ThrowIfNull(sheet);
            ArgumentNullException.ThrowIfNull(assemblies);

            if (startIndex >= assemblies.Count)
            {
                return startIndex;
            }

            int totalRemaining = assemblies.Count - startIndex;

            double titleBlockWidth = GetTitleBlockWidth(sheet);
            double pairTargetWidth = titleBlockWidth > 0d ? titleBlockWidth : (layoutBounds.Width / 2d);
            int maxColumns = Math.Max(1, (int)Math.Floor(layoutBounds.Width / pairTargetWidth));

            m_host.Log($"PlaceAssemblyViews: layoutBounds W={layoutBounds.Width:F1} H={layoutBounds.Height:F1} pairTargetWidth={pairTargetWidth:F1} remainingCount={totalRemaining}");

            for (int columns = Math.Min(maxColumns, totalRemaining); columns >= 1; --columns)
            {
                // Example: an area height of 13 gives floor(13 / 4) = 3 rows at most, whatever the
                // number of assemblies left.
                int maxRows     = Math.Max(1, (int)Math.Floor(areaBounds.Height / MinimumProfileRowHeight));
                int rows        = Math.Min((int)Math.Ceiling((double)totalRemaining / columns), maxRows);
                double cellWidth  = layoutBounds.Width  / columns;
                double cellHeight = areaBounds.Height   / rows;

                if (cellWidth <= 0d || cellHeight <= 0d)
                {
                    continue;
                }

                double cellPadding = Math.Min(cellWidth, cellHeight) * ProfileGridCellPaddingFactor;
                cellPadding = Math.Min(cellPadding, Math.Min(cellWidth, cellHeight) * 0.1d);
                cellPadding = Math.Max(cellPadding, 0d);

                m_host.Log($"PlaceAssemblyViews: trying columns={columns} rows={rows} cellWidth={cellWidth:F1} cellHeight={cellHeight:F1}");

                int placedCount = 0;

                for (int index = startIndex; index < assemblies.Count; ++index)
                {
                    int local     = index - startIndex;
                    int rowIdx    = local / columns;
                    int columnIdx = local % columns;

                    if (rowIdx >= rows)
                    {
                        break;
                    }

                    double left   = layoutBounds.Left + (columnIdx     * cellWidth)  + cellPadding;
                    double right  = layoutBounds.Left + ((columnIdx+1) * cellWidth)  - cellPadding;
                    double top    = areaBounds.Top    - (rowIdx   * cellHeight) - cellPadding;
                    double bottom = areaBounds.Top    - ((rowIdx+1) * cellHeight) + cellPadding;

                    // Same check as for parts: a first-column cell that overlaps the reserved
                    // isometric area vertically is pushed to the right of it.
                    if (bottom < isoReserved.Top && top > isoReserved.Bottom && columnIdx == 0)
                    {
                        left = Math.Max(left, isoReserved.Right + cellPadding);
                    }

                    ProfileGridCell cell = new(left, right, top, bottom);

                    // The sub-assembly is passed through the same view-group placer as a part; its
                    // label is used for the view group.
                    if (!TryPlaceSingleOtherViewGroup(drawingDocument, sheet, (_Document)assemblies[index].AssemblyDocument, assemblies[index].Label, cell, viewStyle, isoStyle, scaleMode, columns == 1, showFrontSideView, showIsoView, makeScaleBigger, applyIsoExtentDimensions))
                    {
                        break;
                    }

                    ++placedCount;
                }

                if (placedCount > 0)
                {
                    return startIndex + placedCount;
                }
            }

            m_host.Log("PlaceAssemblyViews: no column count fit — will continue on next sheet.");
            return startIndex;
        }

        /// <summary>
        /// Same sheet loop as the other-parts sheet, but for sub-assemblies found in the parts
        /// list; the sheets are named "Assemblies", "Assemblies 2", and so on.
        /// </summary>
        private void TryCreateAssemblyViewsSheet(DrawingDocument drawingDocument, _Document modelDocument, DrawingScaleModeOption scaleMode, bool showFrontSideView, bool hiddenLinesRemoved, bool showIsoView, bool isoShaded, bool makeScaleBigger, bool applyIsoExtentDimensions, IReadOnlyList<OtherAssemblyInfo>? assemblyPartsOverride = null)
        {
            ArgumentNullException.ThrowIfNull(drawingDocument);
            ArgumentNullException.ThrowIfNull(modelDocument);

            AssemblyDocument? assemblyDocument = modelDocument as AssemblyDocument;
            if (assemblyDocument == null)
            {
                m_host.Log("Assembly views sheet skipped because the active document is not an assembly.");
                return;
            }

            Sheet? sheetWithBom = FindSheetWithPartsList(drawingDocument);
            if (sheetWithBom == null)
            {
                m_host.Log("Assembly views sheet skipped because no sheet with a parts list was found.");
                return;
            }

            List<OtherAssemblyInfo>? assemblies = assemblyPartsOverride?.ToList()
                                                  ?? CollectAssemblyParts(drawingDocument, sheetWithBom);

            if (assemblies.Count == 0)
            {
                m_host.Log("Assembly views sheet skipped because no sub-assemblies were found in the parts list.");
                return;
            }

            DrawingViewStyleEnum viewStyle = hiddenLinesRemoved
                ? DrawingViewStyleEnum.kHiddenLineRemovedDrawingViewStyle
                : DrawingViewStyleEnum.kHiddenLineDrawingViewStyle;
            DrawingViewStyleEnum isoStyle = isoShaded
                ? DrawingViewStyleEnum.kShadedDrawingViewStyle
                : DrawingViewStyleEnum.kHiddenLineRemovedDrawingViewStyle;

            int sheetCounter = 1;
            int index = 0;

            // As with other parts, each pass makes one sheet and always advances, so an assembly
            // that never fits is skipped rather than retried.
            while (index < assemblies.Count)
            {
                Sheet assemblySheet = CreateEmptyProfilesSheet(drawingDocument, sheetCounter == 1 ? "Assemblies" : $"{"Assemblies"} {sheetCounter}");
                ActivateSheet(assemblySheet);

                LayoutBounds layoutBounds = GetLayoutBounds(assemblySheet);
                double margin = Math.Min(layoutBounds.Width, layoutBounds.Height) * LayoutMarginFactor;

                DrawingView? isoView = AddProfilesAssemblyIsoView(assemblySheet, assemblyDocument, layoutBounds, margin, isoStyle);
                LayoutBounds areaBounds = GetProfilesAreaBounds(assemblySheet, layoutBounds, margin, isoView);

                // With no isometric view, the reserved area collapses to a zero-size corner at the
                // layout's bottom-left, so a cell inside the layout never triggers the
                // first-column shift.
                LayoutBounds isoReserved = isoView != null
                    ? new LayoutBounds(
                        left:   layoutBounds.Left,
                        top:    isoView.Center.Y + isoView.Height / 2d + margin,
                        right:  isoView.Center.X + isoView.Width  / 2d + margin,
                        bottom: layoutBounds.Bottom)
                    : new LayoutBounds(layoutBounds.Left, layoutBounds.Bottom, layoutBounds.Left, layoutBounds.Bottom);

                int nextIndex = PlaceAssemblyViewsOnSheet(drawingDocument, assemblySheet, assemblies, index,
                    layoutBounds, areaBounds, isoReserved, viewStyle, isoStyle, scaleMode, showFrontSideView, showIsoView, makeScaleBigger,
                    applyIsoExtentDimensions);
                // An assembly that fits in no grid on a fresh sheet is logged and dropped, so the
                // loop still ends.
                if (nextIndex == index)
                {
                    m_host.Log($"Assembly view '{assemblies[index].Label}': could not be placed on any sheet — skipping.");
                    ++index;
                }
                else
                {
                    index = nextIndex;
                }

                if (isoView != null)
                {
                    ApplyViewLabelVisibility(isoView, showLabels: false);
                }

                m_host.Log($"Assembly views sheet '{assemblySheet.Name}' created successfully.");
                ++sheetCounter;
            }
        }
        // ── Profiles sheet ────────────────────────────────────────────────────────

        private void TryCreateProfilesSheet(DrawingDocument drawingDocument, _Document modelDocument, ProfilePlacementOptions placementOptions, IReadOnlyList<ProfilePartInfo>? profilePartsOverride = null)
        {
            ArgumentNullException.ThrowIfNull(drawingDocument);
            ArgumentNullException.ThrowIfNull(modelDocument);

            // A part model gets one profile entry labelled "Pos 1", unless an override replaces
            // it. With no assembly passed on, no isometric view is added and no parts-list sheet
            // is required.
            if (modelDocument is PartDocument partDocument)
            {
                List<ProfilePartInfo> singlePartProfileList = profilePartsOverride?.ToList() ?? [new ProfilePartInfo(partDocument, "Pos 1", 0d)];
                TryCreateProfilesSheetCore(drawingDocument, assemblyDocument: null, singlePartProfileList, placementOptions);
                return;
            }

            // Anything that is neither a part nor an assembly ends here with a log entry.
            if (modelDocument is not AssemblyDocument assemblyDocument)
            {
                m_host.Log("Profiles sheet skipped because the active document is not an assembly or part.");
                return;
            }

            Sheet? sheetWithBom = FindSheetWithPartsList(drawingDocument);

            if (sheetWithBom == null)
            {
                m_host.Log("Profiles sheet skipped because no sheet with a parts list was found.");
                return;
            }

            // For an assembly, an override list still needs a parts-list sheet to exist, but it
            // skips CollectProfileParts.
            List<ProfilePartInfo>? profileParts = profilePartsOverride?.ToList()
                                                  ?? CollectProfileParts(drawingDocument, sheetWithBom);

            TryCreateProfilesSheetCore(drawingDocument, assemblyDocument, profileParts, placementOptions);
        }

        /// <summary>
        /// Shared sheet loop for profiles. assemblyDocument decides whether each sheet gets an
        /// isometric view (assembly) or may get a parts list (single part).
        /// </summary>
        private void TryCreateProfilesSheetCore(DrawingDocument drawingDocument, AssemblyDocument? assemblyDocument, List<ProfilePartInfo> profileParts, ProfilePlacementOptions placementOptions)
        {
            if (profileParts.Count == 0)
            {
                m_host.Log("Profiles sheet skipped because no profile parts were found.");
                return;
            }

            // Base view style precedence is shaded first, then hidden-line-removed, then
            // hidden-line, so UseShadedBaseView overrides UseHiddenLinesRemoved.
            DrawingViewStyleEnum viewStyle = placementOptions.UseShadedBaseView
                ? DrawingViewStyleEnum.kShadedDrawingViewStyle
                : placementOptions.UseHiddenLinesRemoved
                    ? DrawingViewStyleEnum.kHiddenLineRemovedDrawingViewStyle
                    : DrawingViewStyleEnum.kHiddenLineDrawingViewStyle;
            DrawingViewStyleEnum isoStyle = placementOptions.UseShadedIsoView
                ? DrawingViewStyleEnum.kShadedDrawingViewStyle
                : DrawingViewStyleEnum.kHiddenLineRemovedDrawingViewStyle;

            // Apply per-view precision override, or leave the default.
            int? viewPrecision = placementOptions.OverridePrecision
                ? placementOptions.PrecisionDigits
                : null;

            // Same progress rule as the other loops: each pass creates one sheet and moves
            // profileIndex forward by at least one.
            int profilesSheetCounter = 1;
            int profileIndex = 0;

            while (profileIndex < profileParts.Count)
            {
                // ── 1. Create or reuse a Profiles sheet ──────────────────────
                Sheet profilesSheet = CreateEmptyProfilesSheet(
                    drawingDocument,
                    profilesSheetCounter == 1
                        ? ProfilesSheetBaseName
                        : $"{ProfilesSheetBaseName} {profilesSheetCounter}");

                ActivateSheet(profilesSheet);

                // The size override must come before GetLayoutBounds, so that the bounds, margin
                // and grid are computed from the resized sheet.
                ApplySheetSizeOverride(profilesSheet, placementOptions.SheetSizeLabel, placementOptions.OrientationLabel);

                LayoutBounds layoutBounds = GetLayoutBounds(profilesSheet);
                double margin = Math.Min(layoutBounds.Width, layoutBounds.Height) * LayoutMarginFactor;

                // ── 2. Add isometric view on the left side of the sheet ───────
                DrawingView? isoView = assemblyDocument != null
                    ? AddProfilesAssemblyIsoView(profilesSheet, assemblyDocument, layoutBounds, margin, isoStyle)
                    : null;

                // Calculate remaining area BELOW the isometric view
                LayoutBounds areaBounds = GetProfilesAreaBounds(profilesSheet, layoutBounds, margin, isoView);

                // Define the isometric view bounds to prevent collisions on the right side.
                LayoutBounds isoReserved = isoView != null
                    ? new LayoutBounds(
                        left:   layoutBounds.Left,
                        top:    isoView.Center.Y + isoView.Height / 2d + margin,
                        right:  isoView.Center.X + isoView.Width  / 2d + margin,
                        bottom: layoutBounds.Bottom)
                    : new LayoutBounds(layoutBounds.Left, layoutBounds.Bottom, layoutBounds.Left, layoutBounds.Bottom);

                // Unlike the other-part grids, the profile placer takes the whole option set and
                // the optional precision, which is null when OverridePrecision is off.
                int nextIndex = PlaceProfileViewsOnSheet(
                    drawingDocument,
                    profilesSheet,
                    profileParts,
                    profileIndex,
                    layoutBounds,
                    areaBounds,
                    isoReserved,
                    placementOptions,
                    viewStyle,
                    viewPrecision);

                // ── 3. Place one parts list per sheet (if user opted in) ─────
                if (placementOptions.PlacePartsList
                    && assemblyDocument == null
                    && profilesSheet.DrawingViews.Count > 0)
                {
                    TryPlacePartsListSafely(
                        profilesSheet,
                        (_Document)profileParts[profileIndex].PartDocument,
                        profilesSheet.DrawingViews[1],
                        $"profiles sheet '{profilesSheet.Name}'");
                }

                // A profile that fits on no fresh sheet is logged and skipped, so the loop always
                // ends.
                if (nextIndex == profileIndex)
                {
                    m_host.Log($"Profile '{profileParts[profileIndex].Label}': could not be placed on any sheet — skipping.");
                    ++profileIndex;
                }
                else
                {
                    profileIndex = nextIndex;
                }

                if (isoView != null)
                {
                    ApplyViewLabelVisibility(isoView, showLabels: false);
                }

                // Forcefully fix BOM view text colours on alternate sheet switch
                Sheet? sheetWithBom = FindSheetWithPartsList(drawingDocument);
                // Prefers the parts-list sheet when it is a different sheet; otherwise it takes
                // the first sheet whose name differs from the profiles sheet, ignoring case. It is
                // null when the profiles sheet is the only sheet.
                Sheet? alternateSheet = (sheetWithBom != null && !ReferenceEquals(sheetWithBom, profilesSheet))
                    ? sheetWithBom
                    : drawingDocument.Sheets.Cast<Sheet>()
                        .FirstOrDefault(s => !string.Equals(s.Name, profilesSheet.Name, StringComparison.OrdinalIgnoreCase));

                m_host.Log($"TryCreateProfilesSheetCore: sheet switch — sheetCount={drawingDocument.Sheets.Count} bomSheet='{sheetWithBom?.Name}' alternateSheet='{alternateSheet?.Name}' profilesSheet='{profilesSheet.Name}'");

                if (alternateSheet != null)
                {
                    try
                    {
                        // The profiles sheet is activated again right after the other sheet, so it
                        // is left active when the pass ends; a failure here is logged and does not
                        // stop sheet creation.
                        ActivateSheet(alternateSheet);
                        ActivateSheet(profilesSheet);
                        m_host.Log($"TryCreateProfilesSheetCore: sheet switch executed — {alternateSheet.Name} → {profilesSheet.Name}");
                    }
                    catch (Exception exception)
                    {
                        m_host.Log("TryCreateProfilesSheetCore: sheet-switch colour fix failed (non-fatal).", exception);
                    }
                }
                else
                {
                    m_host.Log("TryCreateProfilesSheetCore: sheet switch SKIPPED — no alternate sheet found.");
                }

                m_host.Log($"Profiles sheet '{profilesSheet.Name}' created successfully.");
                ++profilesSheetCounter;
            }
        }

        // ── Scale notation ────────────────────────────────────────────────────────

        private static string FormatScaleNotation(DrawingScaleModeOption scaleMode, double scale, DrawingDocument drawingDocument)
        {
            ArgumentNullException.ThrowIfNull(drawingDocument);

            if (scaleMode == DrawingScaleModeOption.BestFit || scale <= 0d)
            {
                return string.Empty;
            }

            // NsEnIso mode matches against the NS-EN-ISO scale list; any other mode matches
            // against the drawing's own preset scales.
            IReadOnlyList<double> allowedScales = scaleMode == DrawingScaleModeOption.NsEnIso
                ? GetNsEnIsoScales()
                : GetDrawingPresetScales(drawingDocument);

            // A preset matches when it differs from scale by less than 0.000001. FirstOrDefault
            // returns 0 when nothing matches, which the positive check below tells apart from a
            // real preset.
            double preset = allowedScales.FirstOrDefault(a => Math.Abs(a - scale) < 0.000001d);

            if (preset > 0d)
            {
                // The matched preset is formatted rather than the raw scale, so float noise is
                // dropped: a scale of 0.2000000001 matching preset 0.2 prints "1:5".
                return preset >= 1d
                    ? preset.ToString("0.###", CultureInfo.InvariantCulture) + ":1"
                    : "1:" + (1d / preset).ToString("0.###", CultureInfo.InvariantCulture);
            }

            // Scales with no preset match are formatted directly. Example: 2.5 gives "2.5:1", and
            // 0.4 gives "1:2.5".
            return scale >= 1d
                ? scale.ToString("0.###", CultureInfo.InvariantCulture) + ":1"
                : "1:" + (1d / scale).ToString("0.###", CultureInfo.InvariantCulture);
        }
    }
}
