/*
 * Builds one or more sheet-metal drawing sheets: it collects the sheet-metal parts, then
 * repeatedly creates a sheet and fills it with part view groups until every part is placed or
 * skipped. For an assembly, the parts come from the visible rows of a parts-list sheet, each part
 * once, ordered by position number. Each new sheet also gets an assembly iso view, and its corner
 * is kept free of the grid. The grid placer tries the widest column count first and lets the group
 * placer size each part. A group that does not fit deletes its views and ends the sheet, and the
 * leftover index starts the next sheet. A parallel group placer handles other models as iso plus
 * front views, and a template reader opens a drawing template hidden to list its title-block and
 * border names and its first-sheet setup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Inventor;
using PropertyTools;
using PropertyTools.Modules;
using DrawingModule.UI;

namespace DrawingModule
{
    public sealed partial class DrawingModule : IPropertyToolsModule, IDisposable
    {
        /// <summary>
        /// Chooses the part list and forwards it to the core builder, which does all sheet
        /// creation; this method only decides where the parts come from.
        /// </summary>
        private void TryCreateSheetMetalSheet(
            DrawingDocument drawingDocument,
            _Document modelDocument,
            DrawingScaleModeOption scaleMode,
            bool showFrontSideView,
            bool showFlatPatternView,
            bool hiddenLinesRemoved,
            bool makeScaleBigger,
            IReadOnlyList<SheetMetalPartInfo>? sheetMetalPartsOverride = null)
        {
            // The document and model are required; the part-list override may be null.
            ArgumentNullException.ThrowIfNull(drawingDocument);
            ArgumentNullException.ThrowIfNull(modelDocument);

            if (modelDocument is PartDocument partDocument)
            {
                // An override list is copied with ToList; without one, the part is the only entry,
                // labelled "Pos 1".
                var parts = sheetMetalPartsOverride?.ToList() ?? [new SheetMetalPartInfo(partDocument, "Pos 1")];
                TryCreateSheetMetalSheetCore(drawingDocument, assemblyDocument: null, parts, scaleMode,
                    showFrontSideView, showFlatPatternView, hiddenLinesRemoved, makeScaleBigger);
                return;
            }

            // Anything other than a part or an assembly is logged and skipped without creating a
            // sheet.
            if (modelDocument is not AssemblyDocument assemblyDocument)
            {
                m_host.Log("Sheet metal sheet skipped because the active document is not an assembly or part.");
                return;
            }

            // Assemblies need a sheet with a parts list, and this check runs before the override
            // is looked at, so it applies even when an override list is supplied.
            Sheet? profileSheet = FindSheetWithPartsList(drawingDocument);
            if (profileSheet == null)
            {
                m_host.Log("Sheet metal sheet skipped because no sheet with a parts list was found.");
                return;
            }

            // Without an override, the parts come from the visible rows of that sheet's parts
            // lists.
            var sheetMetalParts = sheetMetalPartsOverride?.ToList() ?? CollectSheetMetalParts(drawingDocument, profileSheet);
            TryCreateSheetMetalSheetCore(drawingDocument, assemblyDocument, sheetMetalParts, scaleMode,
                showFrontSideView, showFlatPatternView, hiddenLinesRemoved, makeScaleBigger);
        }

        /// <summary>
        /// Loops sheet by sheet. Each pass creates a new profiles sheet, reserves an assembly iso
        /// view when there is an assembly, places as many parts as fit starting at remainingStart,
        /// and advances remainingStart. The loop always ends because every pass advances by at
        /// least one part, either placed or skipped.
        /// </summary>
        private void TryCreateSheetMetalSheetCore(
            DrawingDocument drawingDocument,
            AssemblyDocument? assemblyDocument,
            List<SheetMetalPartInfo> sheetMetalParts,
            DrawingScaleModeOption scaleMode,
            bool showFrontSideView,
            bool showFlatPatternView,
            bool hiddenLinesRemoved,
            bool makeScaleBigger)
        {
            // With no parts, nothing is created, not even an empty sheet.
            if (sheetMetalParts.Count == 0)
            {
                m_host.Log("Sheet metal sheet skipped because no sheet metal parts were found.");
                return;
            }

            // Grid views follow the hidden-lines option, while the assembly iso view always uses
            // hidden-line removal.
            var viewStyle = hiddenLinesRemoved
                ? DrawingViewStyleEnum.kHiddenLineRemovedDrawingViewStyle
                : DrawingViewStyleEnum.kHiddenLineDrawingViewStyle;
            var isoStyle = DrawingViewStyleEnum.kHiddenLineRemovedDrawingViewStyle;
            // sheetIndex numbers the sheets for their names; remainingStart is the index of the
            // first part not yet placed or skipped.
            int sheetIndex = 1;
            int remainingStart = 0;

            while (remainingStart < sheetMetalParts.Count)
            {
                // The first sheet takes the base name alone and later ones add the index, so the
                // third pass appends " 3".
                var smSheet = CreateEmptyProfilesSheet(drawingDocument, sheetIndex == 1
                    ? SheetMetalSheetBaseName
                    : $"{SheetMetalSheetBaseName} {sheetIndex}");
                ActivateSheet(smSheet);

                var layoutBounds = GetLayoutBounds(smSheet);
                // The margin scales with the smaller sheet dimension: a layout 400 by 280 with a
                // factor of 0.02 would get 5.6.
                double layoutMargin = Math.Min(layoutBounds.Width, layoutBounds.Height) * LayoutMarginFactor;

                // Only assemblies get the overall iso view; for a single part, no corner is
                // reserved.
                var isoView = assemblyDocument != null
                    ? AddProfilesAssemblyIsoView(smSheet, assemblyDocument, layoutBounds, layoutMargin, isoStyle)
                    : null;

                var profileAreaBounds = GetProfilesAreaBounds(smSheet, layoutBounds, layoutMargin, isoView);
                // The reserved zone runs from the layout's left edge to the iso view's right edge
                // plus margin, and from the layout bottom up to the iso view's top plus margin,
                // using the view centre and half sizes. Without an iso view it collapses to a
                // zero-size rectangle at the bottom-left corner, so only a cell reaching below the
                // layout bottom could touch it.
                var isoReserved = isoView != null
                    ? new LayoutBounds(layoutBounds.Left, isoView.Center.Y + isoView.Height / 2d + layoutMargin,
                                       isoView.Center.X + isoView.Width / 2d + layoutMargin, layoutBounds.Bottom)
                    : new LayoutBounds(layoutBounds.Left, layoutBounds.Bottom, layoutBounds.Left, layoutBounds.Bottom);

                // Place as many sheet metal views as will fit; returns the next unplaced index.
                int newStart = PlaceSheetMetalViewsOnSheet(
                    drawingDocument, smSheet, sheetMetalParts, remainingStart,
                    layoutBounds, profileAreaBounds, isoReserved,
                    viewStyle, scaleMode, showFrontSideView, showFlatPatternView, hiddenLinesRemoved, makeScaleBigger);

                // No progress means even the first remaining part could not be placed with any
                // column count. The sheet made for this pass still stays in the document.
                if (newStart == remainingStart)
                {
                    // No part fit even on an empty sheet — skip it to avoid an infinite loop.
                    m_host.Log($"Sheet metal part '{sheetMetalParts[remainingStart].Label}': could not be placed on any sheet — skipping.");
                    remainingStart++;
                }
                else
                {
                    remainingStart = newStart;
                }

                // The iso view's label is hidden once per sheet, after the grid is filled.
                if (isoView != null)
                {
                    ApplyViewLabelVisibility(isoView, false);
                }

                m_host.Log($"Sheet metal sheet '{smSheet.Name}' created successfully.");
                sheetIndex++;
            }
        }

        /// <summary>
        /// Gathers the sheet-metal parts referenced by visible rows of every parts list on the
        /// given sheet, together with their position labels, ordered for placement.
        /// </summary>
        private List<SheetMetalPartInfo> CollectSheetMetalParts(DrawingDocument drawingDocument, Sheet sourceSheet)
        {
            ArgumentNullException.ThrowIfNull(drawingDocument);
            ArgumentNullException.ThrowIfNull(sourceSheet);

            // Keyed by full file name, ignoring case, so a part listed in several rows or parts
            // lists is kept once, with the position number found for its first row.
            var parts = new Dictionary<string, SheetMetalPartInfo>(StringComparer.OrdinalIgnoreCase);

            foreach (PartsList partsList in sourceSheet.PartsLists)
            {
                foreach (PartsListRow row in partsList.PartsListRows)
                {
                    // Hidden rows are left out of the sheet-metal layout.
                    if (!row.Visible)
                    {
                        continue;
                    }

                    var partDocument = TryGetSheetMetalPartFromRow(row);
                    if (partDocument == null)
                    {
                        continue;
                    }

                    // The full file name identifies a part across rows and parts lists.
                    string key = partDocument.FullFileName;
                    if (parts.ContainsKey(key))
                    {
                        continue;
                    }

                    // The position comes from the drawing, not from the row, and is prefixed with
                    // "Pos " to form the label used for view names and log lines.
                    string positionNumber = GetProfilePartPosition(drawingDocument, (Document)partDocument);
                    parts[key] = new SheetMetalPartInfo(partDocument, "Pos " + positionNumber);
                }
            }

            // Sorted by the parsed position number first, then by label ignoring case, so labels
            // with the same parsed value still come out in a fixed order.
            return parts.Values
                .OrderBy(p => TryParsePositionNumber(p.Label))
                .ThenBy(p => p.Label, StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        /// <summary>
        /// Walks the BOM rows behind a parts-list row and returns the first component definition
        /// whose document is a sheet-metal part. It returns null when none is found or inspection
        /// fails.
        /// </summary>
        private PartDocument? TryGetSheetMetalPartFromRow(PartsListRow row)
        {
            ArgumentNullException.ThrowIfNull(row);

            try
            {
                var referencedRows = row.ReferencedRows;
                // Inventor collections are 1-based, so indexes run from 1 to Count inclusive.
                for (int rowIndex = 1; rowIndex <= referencedRows.Count; rowIndex++)
                {
                    // Referenced rows that are not drawing BOM rows are skipped.
                    if (referencedRows[rowIndex] is not DrawingBOMRow bomRow)
                    {
                        continue;
                    }

                    // A drawing BOM row without an underlying BOM row is skipped.
                    var bomRowObj = bomRow.BOMRow;
                    if (bomRowObj == null)
                    {
                        continue;
                    }

                    var definitions = bomRowObj.ComponentDefinitions;
                    for (int definitionIndex = 1; definitionIndex <= definitions.Count; definitionIndex++)
                    {
                        // A failure on one definition is logged and the search moves on. The outer
                        // catch handles only COM errors from reading the row and its collections;
                        // other exception types there propagate.
                        try
                        {
                            if (definitions[definitionIndex].Document is not PartDocument childPart)
                            {
                                continue;
                            }

                            // Identify sheet metal parts by SubType GUID.
                            const string sheetMetalSubType = "{9C464203-9BAE-11D3-8BAD-0060B0CE6BB4}";
                            // The comparison is ordinal and case-sensitive, so the SubType must
                            // match the constant exactly, braces included.
                            if (childPart.SubType == sheetMetalSubType)
                            {
                                return childPart;
                            }
                        }
                        catch (Exception ex)
                        {
                            m_host.Log("Sheet metal part lookup failed.", ex);
                        }
                    }
                }
            }
            catch (COMException ex)
            {
                m_host.Log("Sheet metal parts list row inspection failed.", ex);
            }

            return null;
        }

        /// <summary>
        /// Tries column counts from the most that fit down to one, filling cells row by row from
        /// startIndex. The first column count that places at least one part wins, and the return
        /// value is the index of the next unplaced part. Returning startIndex unchanged tells the
        /// caller nothing fit.
        /// </summary>
        private int PlaceSheetMetalViewsOnSheet(
            DrawingDocument drawingDocument,
            Sheet smSheet,
            IReadOnlyList<SheetMetalPartInfo> parts,
            int startIndex,
            LayoutBounds layoutBounds,
            LayoutBounds profileAreaBounds,
            LayoutBounds isoReserved,
            DrawingViewStyleEnum viewStyle,
            DrawingScaleModeOption scaleMode,
            bool showFrontSideView,
            bool showFlatPatternView,
            bool hiddenLinesRemoved,
            bool makeScaleBigger)
        {
            ArgumentNullException.ThrowIfNull(drawingDocument);
            ArgumentNullException.ThrowIfNull(smSheet);
            ArgumentNullException.ThrowIfNull(parts);

            // For an exhausted list, the index is returned unchanged.
            if (startIndex >= parts.Count)
            {
                return startIndex;
            }

            int remainingCount = parts.Count - startIndex;
            double tbWidth = GetTitleBlockWidth(smSheet);
            // Each column is sized for one view group about as wide as the title block. Without a
            // title block, half the layout width is used, which gives at most two columns.
            double pairTargetWidth = tbWidth > 0 ? tbWidth : layoutBounds.Width / 2.0;
            // With a layout width of 400 and a title block width of 180, floor(2.22) gives 2
            // columns. A title block wider than the layout still yields one column.
            int maxColumns = Math.Max(1, (int)Math.Floor(layoutBounds.Width / pairTargetWidth));

            m_host.Log($"PlaceSheetMetalViews: layoutBounds W={layoutBounds.Width:F1} H={layoutBounds.Height:F1} pairTargetWidth={pairTargetWidth:F1} remainingCount={remainingCount}");

            // There are never more columns than parts remain, so a single remaining part starts at
            // one column.
            for (int columns = Math.Min(maxColumns, remainingCount); columns >= 1; columns--)
            {
                // Rows are capped so each cell is at least 4 units tall; parts beyond rows times
                // columns wait for the next sheet. For example, 5 parts in 2 columns want
                // ceil(2.5) = 3 rows, which is allowed when the profile area is at least 12 tall.
                int maxRowsForHeight = Math.Max(1, (int)Math.Floor(profileAreaBounds.Height / MinimumProfileRowHeight));
                int rows = Math.Min((int)Math.Ceiling(remainingCount / (double)columns), maxRowsForHeight);

                // Columns divide the full layout width, while rows divide only the profile area
                // height.
                double cellWidth = layoutBounds.Width / columns;
                double cellHeight = profileAreaBounds.Height / rows;
                // A zero or negative profile-area height makes every column count fail here, which
                // falls through to the no-fit result.
                if (cellWidth <= 0 || cellHeight <= 0)
                {
                    continue;
                }

                m_host.Log($"PlaceSheetMetalViews: trying columns={columns} rows={rows} cellWidth={cellWidth:F1} cellHeight={cellHeight:F1}");

                // Padding is a fraction of the smaller cell side, capped at 10 percent of it and
                // never negative, so a 100 by 60 cell gets at most 6.
                var cellPadding = Math.Min(cellWidth, cellHeight) * ProfileGridCellPaddingFactor;
                cellPadding = Math.Min(cellPadding, Math.Min(cellWidth, cellHeight) * 0.1);
                cellPadding = Math.Max(cellPadding, 0);

                int placed = 0;

                for (int i = startIndex; i < parts.Count; i++)
                {
                    // Parts fill left to right, then top to bottom: with 3 columns, offset 4 lands
                    // in row 1, column 1.
                    int offset = i - startIndex;
                    int row = offset / columns;
                    int col = offset % columns;

                    // The cells are used up, so the remaining parts go to a later sheet.
                    if (row >= rows)
                    {
                        break;
                    }

                    double cellLeft   = layoutBounds.Left + col * cellWidth + cellPadding;
                    double cellRight  = layoutBounds.Left + (col + 1) * cellWidth - cellPadding;
                    // Y decreases downward from the profile area's top, so row 0 is the top row,
                    // and padding moves the top down and the bottom up.
                    double cellTop    = profileAreaBounds.Top - row * cellHeight - cellPadding;
                    double cellBottom = profileAreaBounds.Top - (row + 1) * cellHeight + cellPadding;

                    // Avoid placing in the left column if it overlaps the 2D assembly iso reserved zone.
                    if (cellBottom < isoReserved.Top && cellTop > isoReserved.Bottom && col == 0)
                    {
                        // The cell keeps its right edge and only its left edge moves past the
                        // reserved zone plus padding. This can leave a narrow or zero-width cell,
                        // which the group placer then rejects.
                        cellLeft = Math.Max(cellLeft, isoReserved.Right + cellPadding);
                    }

                    var cell = new ProfileGridCell(cellLeft, cellRight, cellTop, cellBottom);

                    // Rescaling to fit the cell is allowed only in single-column layouts, so wider
                    // layouts reject an oversized group and a narrower count can be tried. A
                    // failure after some parts were placed still ends the sheet rather than
                    // retrying.
                    if (!TryPlaceSingleSheetMetalViewGroup(
                            drawingDocument, smSheet, parts[i], cell,
                            viewStyle, scaleMode,
                            allowCellFallback: columns == 1,
                            showFrontSideView, showFlatPatternView, hiddenLinesRemoved, makeScaleBigger))
                    {
                        // This part didn't fit in its cell — stop filling this sheet.
                        break;
                    }

                    // placed counts consecutive successes from startIndex, so startIndex + placed
                    // is the first part not on this sheet.
                    placed++;
                }

                // Once any part is placed, this column count is kept even if later parts failed.
                // Only a count that places nothing moves on to fewer columns, and the views of
                // rejected groups were already deleted.
                if (placed > 0)
                {
                    return startIndex + placed;
                }
            }

            m_host.Log("PlaceSheetMetalViews: no column count fit — will continue on next sheet.");
            return startIndex;
        }

        /// <summary>
        /// Creates the flat pattern view, the front view and its projection at scale 1, measures
        /// them, and picks one scale that fits the whole row into the cell. It then applies the
        /// scale, recentres the row and adds extent dimensions. On rejection, every view it created
        /// is deleted and false is returned.
        /// </summary>
        private bool TryPlaceSingleSheetMetalViewGroup(
            DrawingDocument drawingDocument,
            Sheet smSheet,
            SheetMetalPartInfo part,
            ProfileGridCell cell,
            DrawingViewStyleEnum viewStyle,
            DrawingScaleModeOption scaleMode,
            bool allowCellFallback,
            bool showFrontSideView,
            bool showFlatPatternView,
            bool hiddenLinesRemoved,
            bool makeScaleBigger)
        {
            ArgumentNullException.ThrowIfNull(drawingDocument);
            ArgumentNullException.ThrowIfNull(smSheet);

            if (cell.Width <= 0 || cell.Height <= 0)
            {
                return false;
            }

            // Nothing is drawn when both view kinds are off, so the caller sees a failure and
            // stops filling.
            if (!showFrontSideView && !showFlatPatternView)
            {
                return false;
            }

            DrawingView? firstView = null;
            DrawingView? secondView = null;
            DrawingView? isoView = null;

            if (showFlatPatternView)
            {
                var partDef = part.PartDocument.ComponentDefinition;
                if (partDef.Type == ObjectTypeEnum.kSheetMetalComponentDefinitionObject)
                {
                    var sheetMetalDef = (SheetMetalComponentDefinition)partDef;
                    // Unfolding creates the flat pattern in the part document when it is missing,
                    // which changes that document. A definition that is not sheet metal skips this
                    // step.
                    if (!sheetMetalDef.HasFlatPattern)
                    {
                        sheetMetalDef.Unfold();
                    }
                }

                // The option map asks for the unfolded model, so this base view shows the flat
                // pattern.
                var slot1Map = m_host.InventorApp.TransientObjects.CreateNameValueMap();
                slot1Map.Add("SheetMetalFoldedModel", false);
                // Views start at scale 1 at provisional positions. Their widths and heights at
                // that scale serve as natural sizes for the fit calculation below.
                firstView = smSheet.DrawingViews.AddBaseView(
                    (_Document)part.PartDocument,
                    m_host.InventorApp.TransientGeometry.CreatePoint2d(cell.Left, cell.CenterY),
                    1d,
                    ViewOrientationTypeEnum.kDefaultViewOrientation,
                    hiddenLinesRemoved
                        ? DrawingViewStyleEnum.kHiddenLineRemovedDrawingViewStyle
                        : DrawingViewStyleEnum.kHiddenLineDrawingViewStyle,
                    null,
                    null,
                    slot1Map);
                // All views of a group share the part label as their name.
                firstView.Name = part.Label;
            }

            if (showFrontSideView)
            {
                double slot2Left = cell.Left;
                if (firstView != null)
                {
                    // The provisional spacing of 5 only keeps the new views apart until the final
                    // placement below.
                    slot2Left = cell.Left + firstView.Width + ProbeViewSpacing;
                }
                secondView = smSheet.DrawingViews.AddBaseView(
                    (_Document)part.PartDocument,
                    m_host.InventorApp.TransientGeometry.CreatePoint2d(slot2Left, cell.CenterY),
                    1d,
                    ViewOrientationTypeEnum.kFrontViewOrientation,
                    viewStyle,
                    string.Empty,
                    Type.Missing,
                    Type.Missing);
                secondView.Name = part.Label;

                double slot3Left = slot2Left + secondView.Width + ProbeViewSpacing;
                // The projection is placed to the right of the front view and takes its style from
                // that base view.
                isoView = smSheet.DrawingViews.AddProjectedView(
                    secondView,
                    m_host.InventorApp.TransientGeometry.CreatePoint2d(slot3Left, cell.CenterY),
                    DrawingViewStyleEnum.kFromBaseDrawingViewStyle,
                    Type.Missing);
                isoView.Name = part.Label;
            }

            // Missing views count as zero size, so they add nothing to the width sum or the height
            // maximum.
            double slot1W = firstView?.Width ?? 0;
            double slot1H = firstView?.Height ?? 0;
            double slot2W = secondView?.Width ?? 0;
            double slot2H = secondView?.Height ?? 0;
            double slot3W = isoView?.Width ?? 0;
            double slot3H = isoView?.Height ?? 0;

            double naturalTotalWidth = slot1W + slot2W + slot3W;
            // The group is laid out in one horizontal row, so the widths add up and only the
            // tallest view sets the height.
            double maxNaturalViewHeight = Math.Max(slot1H, Math.Max(slot2H, slot3H));

            double tbWidth = GetTitleBlockWidth(smSheet);
            // Usable width leaves 6 units of slack but never drops below half the cell: a cell 100
            // wide gives 94, and a cell 10 wide gives 5.
            double cellFitWidth = Math.Max(cell.Width - 6, cell.Width * .5);
            // The title-block width less 6 also caps it. A cell of 100 with a title block of 80
            // gives min(74, 94) = 74. With no title block and a cell 10 wide the result is -1,
            // which the Math.Max below turns into a best-fit scale of 0.
            double availableWidth = Math.Min((tbWidth > 0 ? tbWidth : cellFitWidth) - 6, cellFitWidth);

            const double bestFitGap = 2d;
            // There is one slot per view: the flat pattern counts 1, and the front view plus its
            // projection count 2. The gaps are the views minus one, so all three views give 2 gaps
            // totalling 4.
            int gapCount = (showFlatPatternView ? 1 : 0) + (showFrontSideView ? 2 : 0);
            double totalGap = Math.Max(0, gapCount - 1) * bestFitGap;

            // With 74 available, 4 of gaps and 150 of natural width, the best fit is 70 / 150 =
            // 0.467 before SelectLayoutScale adjusts it. With no measured width, the best fit is
            // 1.
            double bestFitScale = naturalTotalWidth > 0
                ? Math.Max(availableWidth - totalGap, 0) / naturalTotalWidth
                : 1;
            // Whatever the scale mode returns is clamped to the module's scale range before use.
            double layoutScale = Math.Clamp(
                SelectLayoutScale(drawingDocument, scaleMode, bestFitScale, false),
                MinimumScale, MaximumScale);

            // The gaps are added unscaled to the required width.
            double requiredWidth = naturalTotalWidth * layoutScale + totalGap;
            double requiredHeight = maxNaturalViewHeight * layoutScale;

            m_host.Log($"SheetMetal '{part.Label}': bestFitScale={bestFitScale:F4} selectedScale={layoutScale:F4} requiredWidth={requiredWidth:F1} cellWidth={cell.Width:F1} maxHeight={requiredHeight:F1} cellHeight={cell.Height:F1}");

            // Fit is checked against the full cell, not the narrower available width used for the
            // best-fit scale.
            if (requiredWidth > cell.Width || requiredHeight > cell.Height)
            {
                // An oversized group is rejected in multi-column grids, so the caller can stop and
                // retry with fewer columns.
                if (!allowCellFallback)
                {
                    m_host.Log($"SheetMetal '{part.Label}': doesn't fit cell — rejecting.");
                    firstView?.Delete();
                    secondView?.Delete();
                    isoView?.Delete();
                    return false;
                }

                // Single-column fallback: fit to the full cell, taking the smaller of
                // the width-fit and height-fit scales.
                double fallbackFromWidth = naturalTotalWidth > 0
                    ? Math.Max(cell.Width - totalGap, 0) / naturalTotalWidth
                    : layoutScale;
                // A cell 100 by 60 with a natural width of 150, a natural height of 40 and 4 of
                // gaps gives 96 / 150 = 0.64 by width and 1.5 by height, so 0.64 is used.
                double fallbackFromHeight = maxNaturalViewHeight > 0
                    ? cell.Height / maxNaturalViewHeight
                    : layoutScale;
                // Clamping to MinimumScale can still leave the group too large, which the second
                // check catches.
                layoutScale = Math.Clamp(Math.Min(fallbackFromWidth, fallbackFromHeight), MinimumScale, MaximumScale);

                requiredWidth = naturalTotalWidth * layoutScale + totalGap;
                requiredHeight = maxNaturalViewHeight * layoutScale;

                m_host.Log($"SheetMetal '{part.Label}': cell-fit fallback scale={layoutScale:F4}");

                if (requiredWidth > cell.Width || requiredHeight > cell.Height)
                {
                    m_host.Log($"SheetMetal '{part.Label}': still overflows after cell-fit fallback — skipping.");
                    firstView?.Delete();
                    secondView?.Delete();
                    isoView?.Delete();
                    return false;
                }
            }

            if (makeScaleBigger)
            {
                // Doubling is tried once and capped at MaximumScale. It is kept only if the whole
                // row still fits the cell, so 0.3 becomes 0.6 only when the width and height at
                // 0.6 fit.
                double biggerScale = Math.Min(layoutScale * 2, MaximumScale);
                double biggerWidth  = naturalTotalWidth * biggerScale + totalGap;
                double biggerHeight = maxNaturalViewHeight * biggerScale;
                if (biggerWidth <= cell.Width && biggerHeight <= cell.Height)
                {
                    layoutScale   = biggerScale;
                    requiredWidth  = biggerWidth;
                    requiredHeight = biggerHeight;
                    m_host.Log($"SheetMetal '{part.Label}': make-scale-bigger applied scale={layoutScale:F4}");
                }
                else
                {
                    m_host.Log($"SheetMetal '{part.Label}': make-scale-bigger skipped (scale={biggerScale:F4} would overflow), keeping scale={layoutScale:F4}");
                }
            }

            // Drawn widths at the final scale drive the placement, while the natural sizes stay
            // the scale-1 measurements.
            double slot1DrawnWidth  = slot1W * layoutScale;
            double slot2DrawnWidth  = slot2W * layoutScale;
            double slot3DrawnWidth  = slot3W * layoutScale;

            // Scale and the scale string are applied to the two base views; the projection is not
            // set directly here.
            if (firstView != null) firstView.Scale = layoutScale;
            if (secondView != null) secondView.Scale = layoutScale;
            if (firstView != null) ApplyScaleString(firstView, layoutScale);
            if (secondView != null) ApplyScaleString(secondView, layoutScale);

            // Place flat pattern first (leftmost), then the front view, then its projection last (rightmost).
            double cursorX = cell.CenterX - requiredWidth / 2d;
            // The row starts half its required width left of the cell centre, so it is centred
            // horizontally, and all views share the cell's vertical centre.
            double centerY = cell.CenterY;
            if (firstView != null)
            {
                firstView.Center = m_host.InventorApp.TransientGeometry.CreatePoint2d(cursorX + slot1DrawnWidth / 2d, centerY);
                // The gap after the flat pattern is added only when front views follow, matching
                // the gap count used for the scale.
                cursorX += slot1DrawnWidth + (showFrontSideView ? bestFitGap : 0d);
            }
            if (secondView != null)
            {
                secondView.Center = m_host.InventorApp.TransientGeometry.CreatePoint2d(cursorX + slot2DrawnWidth / 2d, centerY);
                cursorX += slot2DrawnWidth + bestFitGap;
            }
            if (isoView != null)
            {
                isoView.Center = m_host.InventorApp.TransientGeometry.CreatePoint2d(cursorX + slot3DrawnWidth / 2d, centerY);
            }

            // Only one label per group is shown: the front view's label when front views exist,
            // otherwise the flat pattern's.
            if (showFrontSideView)
            {
                if (secondView != null) ApplyViewLabelVisibility(secondView, true);
                if (isoView != null) ApplyViewLabelVisibility(isoView, false);
                if (firstView != null) ApplyViewLabelVisibility(firstView, false);
            }
            else if (firstView != null)
            {
                ApplyViewLabelVisibility(firstView, true);
            }

            var limitViews = new List<DrawingView>();
            if (firstView != null) limitViews.Add(firstView);
            if (secondView != null) limitViews.Add(secondView);
            if (isoView != null) limitViews.Add(isoView);

            // Extent dimensions are computed over all views of the group, widths included.
            ApplyExtentDimensions(limitViews, allowIsoDimensions: true);

            return true;
        }

        /// <summary>Places an optional iso view and an optional front view with its projection in a grid cell.</summary>
        private bool TryPlaceSingleOtherViewGroup(
            DrawingDocument drawingDocument,
            Sheet sheet,
            _Document modelDocument,
            string label,
            ProfileGridCell cell,
            DrawingViewStyleEnum viewStyle,
            DrawingViewStyleEnum isoStyle,
            DrawingScaleModeOption scaleMode,
            bool allowCellFallback,
            bool showFrontSideView,
            bool showIsoView,
            bool makeScaleBigger,
            bool applyIsoExtentDimensions)
        {
            ArgumentNullException.ThrowIfNull(drawingDocument);
            ArgumentNullException.ThrowIfNull(sheet);
            ArgumentNullException.ThrowIfNull(modelDocument);

            if (cell.Width <= 0 || cell.Height <= 0)
            {
                return false;
            }

            // Fails without creating views when both view kinds are off.
            if (!showFrontSideView && !showIsoView)
            {
                return false;
            }

            DrawingView? firstView = null;
            DrawingView? secondView = null;
            DrawingView? isoView = null;

            if (showIsoView)
            {
                // The iso base view uses the separate isoStyle and a top-right iso orientation,
                // created at scale 1 for measuring.
                isoView = sheet.DrawingViews.AddBaseView(
                    modelDocument,
                    m_host.InventorApp.TransientGeometry.CreatePoint2d(cell.Left, cell.CenterY),
                    1d,
                    ViewOrientationTypeEnum.kIsoTopRightViewOrientation,
                    isoStyle,
                    string.Empty,
                    Type.Missing,
                    Type.Missing);
                isoView.Name = label;
            }

            if (showFrontSideView)
            {
                double slot2Left = cell.Left;
                if (isoView != null)
                {
                    slot2Left = cell.Left + isoView.Width + ProbeViewSpacing;
                }
                // Here firstView is the front base view and secondView its projection, while slot
                // 3 holds the iso view.
                firstView = sheet.DrawingViews.AddBaseView(
                    modelDocument,
                    m_host.InventorApp.TransientGeometry.CreatePoint2d(slot2Left, cell.CenterY),
                    1d,
                    ViewOrientationTypeEnum.kFrontViewOrientation,
                    viewStyle,
                    string.Empty,
                    Type.Missing,
                    Type.Missing);
                firstView.Name = label;

                // The provisional spacing of 5 only separates the views until they are recentred
                // below.
                double slot1Left = slot2Left + firstView.Width + ProbeViewSpacing;
                secondView = sheet.DrawingViews.AddProjectedView(
                    firstView,
                    m_host.InventorApp.TransientGeometry.CreatePoint2d(slot1Left, cell.CenterY),
                    DrawingViewStyleEnum.kFromBaseDrawingViewStyle,
                    Type.Missing);
                secondView.Name = label;
            }

            // Missing views contribute zero width and height to the sums below.
            double slot1W = firstView?.Width ?? 0;
            double slot1H = firstView?.Height ?? 0;
            double slot2W = secondView?.Width ?? 0;
            double slot2H = secondView?.Height ?? 0;
            double slot3W = isoView?.Width ?? 0;
            double slot3H = isoView?.Height ?? 0;

            double naturalTotalWidth = slot1W + slot2W + slot3W;
            double maxNaturalViewHeight = Math.Max(slot1H, Math.Max(slot2H, slot3H));

            double tbWidth = GetTitleBlockWidth(sheet);
            double cellFitWidth = Math.Max(cell.Width - 6, cell.Width * .5);
            // Uses the same usable-width rule as the sheet-metal group: at least half the cell,
            // and at most the title-block width less 6.
            double availableWidth = Math.Min((tbWidth > 0 ? tbWidth : cellFitWidth) - 6, cellFitWidth);

            const double bestFitGap = 2d;
            // Count actual gaps: with both views there are 2 inter-segment gaps, otherwise at most 1.
            int gapCount = (showFrontSideView ? 2 : 0) + (showIsoView ? 1 : 0);
            // Iso plus front gives 3 views and 2 gaps totalling 4, while front alone gives 2 views
            // and a single gap of 2.
            double totalGap = Math.Max(0, gapCount - 1) * bestFitGap;

            double bestFitScale = naturalTotalWidth > 0
                ? Math.Max(availableWidth - totalGap, 0) / naturalTotalWidth
                : 1;
            // The scale from the selected mode is clamped to the module's range.
            double layoutScale = Math.Clamp(
                SelectLayoutScale(drawingDocument, scaleMode, bestFitScale, false),
                MinimumScale, MaximumScale);

            double requiredWidth = naturalTotalWidth * layoutScale + totalGap;
            double requiredHeight = maxNaturalViewHeight * layoutScale;

            m_host.Log($"OtherView '{label}': bestFitScale={bestFitScale:F4} selectedScale={layoutScale:F4} requiredWidth={requiredWidth:F1} cellWidth={cell.Width:F1} maxHeight={requiredHeight:F1} cellHeight={cell.Height:F1}");

            // On rejection, any created views are deleted; only a single-column grid gets the
            // rescale below.
            if (requiredWidth > cell.Width || requiredHeight > cell.Height)
            {
                if (!allowCellFallback)
                {
                    m_host.Log($"OtherView '{label}': doesn't fit cell — rejecting.");
                    firstView?.Delete();
                    secondView?.Delete();
                    isoView?.Delete();
                    return false;
                }

                double fallbackFromWidth = naturalTotalWidth > 0
                    ? Math.Max(cell.Width - totalGap, 0) / naturalTotalWidth
                    : layoutScale;
                double fallbackFromHeight = maxNaturalViewHeight > 0
                    ? cell.Height / maxNaturalViewHeight
                    : layoutScale;
                // Takes the smaller of the width-fit and height-fit scales, clamped; the check
                // below rejects groups still too big at MinimumScale.
                layoutScale = Math.Clamp(Math.Min(fallbackFromWidth, fallbackFromHeight), MinimumScale, MaximumScale);

                requiredWidth = naturalTotalWidth * layoutScale + totalGap;
                requiredHeight = maxNaturalViewHeight * layoutScale;

                m_host.Log($"OtherView '{label}': cell-fit fallback scale={layoutScale:F4}");

                if (requiredWidth > cell.Width || requiredHeight > cell.Height)
                {
                    m_host.Log($"OtherView '{label}': still overflows after cell-fit fallback — skipping.");
                    firstView?.Delete();
                    secondView?.Delete();
                    isoView?.Delete();
                    return false;
                }
            }

            if (makeScaleBigger)
            {
                // Doubling is kept only when the whole row still fits the cell at the doubled,
                // capped scale.
                double biggerScale = Math.Min(layoutScale * 2, MaximumScale);
                double biggerWidth  = naturalTotalWidth * biggerScale + totalGap;
                double biggerHeight = maxNaturalViewHeight * biggerScale;
                if (biggerWidth <= cell.Width && biggerHeight <= cell.Height)
                {
                    layoutScale    = biggerScale;
                    requiredWidth  = biggerWidth;
                    requiredHeight = biggerHeight;
                    m_host.Log($"OtherView '{label}': make-scale-bigger applied scale={layoutScale:F4}");
                }
                else
                {
                    m_host.Log($"OtherView '{label}': make-scale-bigger skipped (scale={biggerScale:F4} would overflow), keeping scale={layoutScale:F4}");
                }
            }

            double slot1DrawnWidth  = slot1W * layoutScale;
            double slot2DrawnWidth  = slot2W * layoutScale;
            double slot3DrawnWidth  = slot3W * layoutScale;

            // Scale and the scale string are applied to the front and iso base views; the
            // projection is not set directly here.
            if (firstView != null) firstView.Scale = layoutScale;
            if (isoView != null) isoView.Scale = layoutScale;
            if (firstView != null) ApplyScaleString(firstView, layoutScale);
            if (isoView != null) ApplyScaleString(isoView, layoutScale);

            // Iso (leftmost), then Front, then its projection (rightmost).
            double cursorX = cell.CenterX - requiredWidth / 2d;
            // Views go iso, front, then projection, 2 units apart, starting half the required
            // width left of the cell centre.
            double centerY = cell.CenterY;
            if (isoView != null)
            {
                isoView.Center = m_host.InventorApp.TransientGeometry.CreatePoint2d(cursorX + slot3DrawnWidth / 2d, centerY);
                // The gap after the iso view is added only when front views follow.
                cursorX += slot3DrawnWidth + (showFrontSideView ? bestFitGap : 0d);
            }
            if (firstView != null)
            {
                firstView.Center = m_host.InventorApp.TransientGeometry.CreatePoint2d(cursorX + slot1DrawnWidth / 2d, centerY);
                cursorX += slot1DrawnWidth + bestFitGap;
            }
            if (secondView != null)
            {
                secondView.Center = m_host.InventorApp.TransientGeometry.CreatePoint2d(cursorX + slot2DrawnWidth / 2d, centerY);
            }

            // Only one label per group is shown: the front view's label when present, otherwise
            // the iso view's.
            if (showFrontSideView && firstView != null)
            {
                ApplyViewLabelVisibility(firstView, true);
                if (secondView != null) ApplyViewLabelVisibility(secondView, false);
                if (isoView != null) ApplyViewLabelVisibility(isoView, false);
            }
            else if (isoView != null)
            {
                ApplyViewLabelVisibility(isoView, true);
            }

            // Collect views to feed into ApplyExtentDimensions; iso too (if user enabled).
            var limitViews = new List<DrawingView>();
            if (firstView != null) limitViews.Add(firstView);
            if (secondView != null) limitViews.Add(secondView);
            if (applyIsoExtentDimensions && isoView != null) limitViews.Add(isoView);

            // Width dimensions are added only when iso extents are requested, the same switch that
            // adds the iso view to the list.
            ApplyExtentDimensions(limitViews, allowIsoDimensions: applyIsoExtentDimensions);

            return true;
        }

        /// <summary>Finds a named border definition in the document. Throws if not found.</summary>
        private static BorderDefinition GetBorderDefinition(DrawingDocument drawingDocument, string definitionName)
        {
            try
            {
                // A missing name makes the COM indexer throw, and the error is rethrown as
                // InvalidOperationException carrying the name.
                return drawingDocument.BorderDefinitions[definitionName];
            }
            catch (COMException ex)
            {
                throw new InvalidOperationException(
                    $"Border definition not found: '{definitionName}'.", ex);
            }
        }
        /// <summary>
        /// Looks up a title block definition by name the same way, turning the COM error for a
        /// missing name into InvalidOperationException.
        /// </summary>
        private static TitleBlockDefinition GetTitleBlockDefinition(DrawingDocument drawingDocument, string definitionName)
        {
            try
            {
                return drawingDocument.TitleBlockDefinitions[definitionName];
            }
            catch (COMException ex)
            {
                throw new InvalidOperationException(
                    $"Title block definition not found: '{definitionName}'.", ex);
            }
        }

        /// <summary>
        /// Opens the template as a hidden document, lists its title-block and border definition
        /// names, and reads the first sheet's title block, border and size. It then closes the
        /// template without saving. A blank path, a missing file and any failure all return an
        /// empty TemplateDefinitionInfo.
        /// </summary>
        private TemplateDefinitionInfo ReadTemplateDefinitions(string templatePath)
        {
            // A blank or missing path returns empty info without opening anything.
            if (string.IsNullOrWhiteSpace(templatePath) || !File.Exists(templatePath))
            {
                return new TemplateDefinitionInfo();
            }

            DrawingDocument? tempDoc = null;
            try
            {
                // The false argument opens the document without showing it. The file must open as
                // a drawing document, or the cast throws and the empty result is returned.
                tempDoc = (DrawingDocument)m_host.InventorApp.Documents.Open(templatePath, false);

                var titleBlockNames = new List<string>();
                foreach (TitleBlockDefinition def in tempDoc.TitleBlockDefinitions)
                {
                    titleBlockNames.Add(def.Name);
                }

                var borderNames = new List<string>();
                foreach (BorderDefinition def in tempDoc.BorderDefinitions)
                {
                    borderNames.Add(def.Name);
                }

                string firstSheetTitleBlock = string.Empty;
                string firstSheetBorder = string.Empty;
                string firstSheetSize = string.Empty;

                // Sheets are 1-based; a template without sheets keeps the three first-sheet values
                // empty.
                if (tempDoc.Sheets.Count >= 1)
                {
                    var sheet = tempDoc.Sheets[1];
                    // A sheet without a title block or border yields an empty name instead of
                    // failing.
                    firstSheetTitleBlock = sheet.TitleBlock?.Definition?.Name ?? string.Empty;
                    firstSheetBorder = sheet.Border?.Definition?.Name ?? string.Empty;
                    firstSheetSize = SheetSizeLabel(sheet);
                }

                return new TemplateDefinitionInfo
                {
                    TitleBlockNames = titleBlockNames,
                    BorderNames = borderNames,
                    FirstSheetTitleBlock = firstSheetTitleBlock,
                    FirstSheetBorder = firstSheetBorder,
                    FirstSheetSize = firstSheetSize
                };
            }
            catch (Exception ex)
            {
                // Any failure while opening or reading is logged and yields empty info, and the
                // finally block still closes an opened drawing.
                m_host.Log("ReadTemplateDefinitions failed.", ex);
                return new TemplateDefinitionInfo();
            }
            finally
            {
                if (tempDoc is not null)
                {
                    // Closing discards changes, and a failure while closing is ignored so it
                    // cannot replace the result or the logged error.
                    try { tempDoc.Close(false); } catch { }
                }
            }
        }
    }
}
