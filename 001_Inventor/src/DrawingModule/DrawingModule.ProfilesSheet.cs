/*
 * Builds the profiles sheet of a drawing. It gathers the distinct part documents behind the
 * visible parts-list rows of a source sheet and sorts them by position number. It copies an
 * existing sheet as a blank template and moves the copy into its group's slot in the sheet order.
 * Grouping rests on names: the text before a colon, or one of a fixed set of base names, gives the
 * group, and each group has a fixed rank. On the new sheet an assembly iso view is scaled into the
 * lower-left corner, and profile views fill a grid around it; each call reports how far through
 * the profile list it got.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Inventor;
using PropertyTools.Modules;

namespace DrawingModule;

public sealed partial class DrawingModule : IPropertyToolsModule, IDisposable
{
    /// <summary>
    /// Returns one entry per distinct part file, so a part listed on several rows or in several
    /// parts lists appears once, labelled from the first visible row that yields it; file paths are
    /// compared without regard to case.
    /// </summary>
    private List<ProfilePartInfo> CollectProfileParts(DrawingDocument drawingDocument, Sheet sourceSheet)
    {
        ArgumentNullException.ThrowIfNull(drawingDocument);
        ArgumentNullException.ThrowIfNull(sourceSheet);

        Dictionary<string, ProfilePartInfo> profiles = new(StringComparer.OrdinalIgnoreCase);

        foreach (PartsList partsList in sourceSheet.PartsLists)
        {
            foreach (PartsListRow partsListRow in partsList.PartsListRows)
            {
                // Hidden rows are left out, so a part shown only on hidden rows gets no profile
                // view.
                if (!partsListRow.Visible)
                {
                    continue;
                }

                // Rows for which this returns null are skipped and never reach the profile list.
                PartDocument? partDocument = TryGetProfilePartFromPartsListRow(partsListRow);
                if (partDocument == null)
                {
                    continue;
                }

                string fullFileName = partDocument.FullFileName;
                if (profiles.ContainsKey(fullFileName))
                {
                    continue;
                }

                // The position comes from the drawing document and the part, not from the row
                // being read.
                string position = GetProfilePartPosition(drawingDocument, (Document)partDocument);
                string label = $"Pos {position}";
                profiles[fullFileName] = new ProfilePartInfo(partDocument, label, 0.0);
            }
        }

        // Sorting is numeric first, then by label: "Pos 2" comes before "Pos 10". Labels whose
        // position is not a whole number, such as "Pos 4a", get int.MaxValue and so follow all
        // numbered ones, ordered among themselves by label.
        return profiles.Values
            .OrderBy((ProfilePartInfo profile) =>
            {
                return TryParsePositionNumber(profile.Label);
            })
            .ThenBy((ProfilePartInfo profile) => profile.Label, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// Reads the text after the last space as an integer. "Pos 12" gives 12, while a label with no
    /// space, an empty tail or a non-numeric tail gives int.MaxValue, so the caller sorts it last.
    /// </summary>
    private static int TryParsePositionNumber(string label)
    {
        ReadOnlySpan<char> span = label.AsSpan();
        int lastSpace = span.LastIndexOf(' ');
        if (lastSpace >= 0 && int.TryParse(span[(lastSpace + 1)..].ToString(), out int number))
        {
            return number;
        }

        return int.MaxValue;
    }

    /// <summary>
    /// Neighbours are looked up before the copy exists, so the search cannot hit the new sheet. The
    /// template is the last sheet already in the group, else the first sheet of a later group, else
    /// the sheet FindSheetWithPartsList returns, else the active sheet.
    /// </summary>
    private Sheet CreateEmptyProfilesSheet(DrawingDocument drawingDocument, string baseSheetName)
    {
        ArgumentNullException.ThrowIfNull(drawingDocument);
        ArgumentException.ThrowIfNullOrWhiteSpace(baseSheetName);

        Sheet? insertAfter = FindLastSheetInGroup(drawingDocument, null, baseSheetName);
        Sheet? insertBefore = null;
        if (insertAfter == null)
        {
            // Only needed when the group has no sheet yet; the new sheet will then go in front of
            // the next group in rank.
            insertBefore = FindFirstSheetInLaterGroup(drawingDocument, baseSheetName);
        }

        Sheet templateSheet = insertAfter
            ?? insertBefore
            ?? FindSheetWithPartsList(drawingDocument)
            ?? drawingDocument.ActiveSheet;

        Sheet profilesSheet = templateSheet.CopyTo(drawingDocument);
        // The name is set before moving, because the group lookup in MoveSheetToGroupedPosition
        // recognises the new sheet by its name.
        profilesSheet.Name = GetUniqueSheetName(drawingDocument, baseSheetName);

        // Scrub the copy: drop the template's drawing views and parts lists.
        for (int viewIndex = profilesSheet.DrawingViews.Count; viewIndex >= 1; viewIndex--)
        {
            // Deleting from the last index down keeps the remaining indexes valid; counting upward
            // would skip items as the 1-based collection shifts after each delete.
            profilesSheet.DrawingViews[viewIndex].Delete();
        }

        for (int partsListIndex = profilesSheet.PartsLists.Count; partsListIndex >= 1; partsListIndex--)
        {
            profilesSheet.PartsLists[partsListIndex].Delete();
        }

        MoveSheetToGroupedPosition(drawingDocument, profilesSheet, baseSheetName, insertAfter, insertBefore);

        return profilesSheet;
    }

    /// <summary>
    /// Prefers placing the sheet after the neighbour found before copying. With none, it searches
    /// the group again, excluding the new sheet, and failing that puts the sheet before the first
    /// sheet of a later-ranked group. With no such sheet it stays wherever CopyTo put it.
    /// </summary>
    private void MoveSheetToGroupedPosition(DrawingDocument drawingDocument, Sheet sheet, string baseSheetName, Sheet? insertAfter, Sheet? insertBefore)
    {
        ArgumentNullException.ThrowIfNull(drawingDocument);
        ArgumentNullException.ThrowIfNull(sheet);
        ArgumentException.ThrowIfNullOrWhiteSpace(baseSheetName);

        Sheet? targetSheet = insertAfter ?? FindLastSheetInGroup(drawingDocument, sheet, baseSheetName);
        if (targetSheet == null)
        {
            Sheet? placeBefore = insertBefore ?? FindFirstSheetInLaterGroup(drawingDocument, baseSheetName);
            if (placeBefore != null)
            {
                TryMoveSheetBefore(sheet, placeBefore);
            }
            return;
        }

        TryMoveSheetAfter(sheet, targetSheet);
    }

    /// <summary>
    /// Returns the group member with the highest 1-based position. When createdSheet is given, it
    /// and every sheet after it are ignored. Example: "Assemblies" at 1, "Assemblies 2" at 2, the
    /// new sheet at 3 and "Assemblies 3" at 4 give the sheet at 2.
    /// </summary>
    private static Sheet? FindLastSheetInGroup(DrawingDocument drawingDocument, Sheet? createdSheet, string baseSheetName)
    {
        int createdSheetIndex = createdSheet == null
            ? -1
            : TryGetSheetIndex(drawingDocument, createdSheet);

        Sheet? lastInGroup = null;
        int lastInGroupIndex = -1;
        foreach (Sheet candidate in drawingDocument.Sheets)
        {
            // The new sheet is matched by name, the same key the index lookup uses.
            if (createdSheet != null && string.Equals(candidate.Name, createdSheet.Name, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            if (!IsSheetInGroup(candidate, baseSheetName))
            {
                continue;
            }

            int candidateIndex = TryGetSheetIndex(drawingDocument, candidate);
            // A candidate whose index can't be found is skipped as well.
            if (candidateIndex < 0 || (createdSheetIndex >= 0 && candidateIndex > createdSheetIndex))
            {
                continue;
            }

            if (candidateIndex >= lastInGroupIndex)
            {
                lastInGroup = candidate;
                lastInGroupIndex = candidateIndex;
            }
        }

        return lastInGroup;
    }

    /// <summary>
    /// Walks sheets in document order and returns the first whose group ranks strictly after the
    /// base group. Sheets with no recognised group name are skipped. A colon always yields a group,
    /// and an unranked one counts as int.MaxValue, so "Custom: 1" comes after every named group.
    /// </summary>
    private static Sheet? FindFirstSheetInLaterGroup(DrawingDocument drawingDocument, string baseSheetName)
    {
        foreach (Sheet sheet in drawingDocument.Sheets)
        {
            if (IsSheetInGroup(sheet, baseSheetName))
            {
                continue;
            }

            string? sheetGroupName = TryGetSheetGroupName(sheet);
            if (sheetGroupName == null)
            {
                continue;
            }

            if (CompareSheetGroupOrder(baseSheetName, sheetGroupName) < 0)
            {
                return sheet;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the 1-based position of the first sheet whose name matches, ignoring case, or -1
    /// when the sheet is null or not found. Sheets sharing a name would therefore share an index.
    /// </summary>
    private static int TryGetSheetIndex(DrawingDocument drawingDocument, Sheet targetSheet)
    {
        if (targetSheet == null)
        {
            return -1;
        }

        int index = 1;
        foreach (object item in drawingDocument.Sheets)
        {
            if (string.Equals(((Sheet)item).Name, targetSheet.Name, StringComparison.OrdinalIgnoreCase))
            {
                return index;
            }

            index++;
        }

        return -1;
    }

    /// <summary>
    /// Maps a sheet name to its group, or null when no rule applies. The text before a colon wins,
    /// so "Sheet metal: Brackets" gives "Sheet metal". Unlike ResolveGroupBaseName, any name
    /// starting with Layout or Presentation matches, such as "Layouts", and an unknown name gives
    /// null rather than itself.
    /// </summary>
    private static string? TryGetSheetGroupName(Sheet sheet)
    {
        ArgumentNullException.ThrowIfNull(sheet);

        string sheetName = sheet.Name ?? string.Empty;
        int separatorIndex = sheetName.IndexOf(':');
        // A colon at index 0 is not a separator, so ":A" falls through to the name rules.
        if (separatorIndex > 0)
        {
            return sheetName[..separatorIndex].Trim();
        }

        if (sheetName.StartsWith("Layout", StringComparison.OrdinalIgnoreCase))
        {
            return "Layout";
        }

        if (sheetName.StartsWith("Presentation", StringComparison.OrdinalIgnoreCase))
        {
            return "Presentation";
        }

        if (string.Equals(sheetName, ProfilesSheetBaseName, StringComparison.OrdinalIgnoreCase)
            || sheetName.StartsWith("Profiles ", StringComparison.OrdinalIgnoreCase))
        {
            return ProfilesSheetBaseName;
        }

        if (string.Equals(sheetName, SheetMetalSheetBaseName, StringComparison.OrdinalIgnoreCase)
            || sheetName.StartsWith("Sheet metal ", StringComparison.OrdinalIgnoreCase))
        {
            return SheetMetalSheetBaseName;
        }

        if (string.Equals(sheetName, "Other parts", StringComparison.OrdinalIgnoreCase)
            || sheetName.StartsWith("Other parts ", StringComparison.OrdinalIgnoreCase))
        {
            return "Other parts";
        }

        if (string.Equals(sheetName, "Assemblies", StringComparison.OrdinalIgnoreCase)
            || sheetName.StartsWith("Assemblies ", StringComparison.OrdinalIgnoreCase))
        {
            return "Assemblies";
        }

        return null;
    }

    /// <summary>
    /// Negative when leftGroup ranks before rightGroup. Both names pass through GetSheetGroupOrder,
    /// so a suffixed name such as "Assemblies 2" ranks like its base.
    /// </summary>
    private static int CompareSheetGroupOrder(string leftGroup, string rightGroup)
    {
        return GetSheetGroupOrder(leftGroup).CompareTo(GetSheetGroupOrder(rightGroup));
    }

    /// <summary>
    /// Reduces a group or sheet name to its base group name and returns the input unchanged when no
    /// rule matches. GetSheetGroupOrder and IsSheetInGroup rely on that fallback, so unknown groups
    /// still compare by their own name.
    /// </summary>
    private static string ResolveGroupBaseName(string sheetName)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(sheetName);

        int separatorIndex = sheetName.IndexOf(':');
        if (separatorIndex > 0)
        {
            return sheetName[..separatorIndex].Trim();
        }

        if (string.Equals(sheetName, ProfilesSheetBaseName, StringComparison.OrdinalIgnoreCase)
            || sheetName.StartsWith("Profiles ", StringComparison.OrdinalIgnoreCase))
        {
            return ProfilesSheetBaseName;
        }

        if (string.Equals(sheetName, SheetMetalSheetBaseName, StringComparison.OrdinalIgnoreCase)
            || sheetName.StartsWith("Sheet metal ", StringComparison.OrdinalIgnoreCase))
        {
            return SheetMetalSheetBaseName;
        }

        if (string.Equals(sheetName, "Other parts", StringComparison.OrdinalIgnoreCase)
            || sheetName.StartsWith("Other parts ", StringComparison.OrdinalIgnoreCase))
        {
            return "Other parts";
        }

        if (string.Equals(sheetName, "Assemblies", StringComparison.OrdinalIgnoreCase)
            || sheetName.StartsWith("Assemblies ", StringComparison.OrdinalIgnoreCase))
        {
            return "Assemblies";
        }

        if (string.Equals(sheetName, "Layout", StringComparison.OrdinalIgnoreCase)
            || sheetName.StartsWith("Layout ", StringComparison.OrdinalIgnoreCase))
        {
            return "Layout";
        }

        if (string.Equals(sheetName, "Presentation", StringComparison.OrdinalIgnoreCase)
            || sheetName.StartsWith("Presentation ", StringComparison.OrdinalIgnoreCase))
        {
            return "Presentation";
        }

        return sheetName;
    }

    /// <summary>
    /// Ranks run Layout 0, Presentation 5, ProfilesSheetBaseName 10, SheetMetalSheetBaseName 20,
    /// Other parts 30 and Assemblies 40. Any other name gets int.MaxValue, so unknown groups tie
    /// with one another and rank after every known group.
    /// </summary>
    private static int GetSheetGroupOrder(string groupName)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(groupName);

        string baseName = ResolveGroupBaseName(groupName);
        if (string.Equals(baseName, "Layout", StringComparison.OrdinalIgnoreCase))
        {
            return 0;
        }

        if (string.Equals(baseName, "Presentation", StringComparison.OrdinalIgnoreCase))
        {
            return 5;
        }

        if (string.Equals(baseName, ProfilesSheetBaseName, StringComparison.OrdinalIgnoreCase))
        {
            return 10;
        }

        if (string.Equals(baseName, SheetMetalSheetBaseName, StringComparison.OrdinalIgnoreCase))
        {
            return 20;
        }

        if (string.Equals(baseName, "Other parts", StringComparison.OrdinalIgnoreCase))
        {
            return 30;
        }

        if (string.Equals(baseName, "Assemblies", StringComparison.OrdinalIgnoreCase))
        {
            return 40;
        }

        return int.MaxValue;
    }

    /// <summary>
    /// A sheet is in the group when its name equals the base name or continues it with a colon or a
    /// space. For "Assemblies" that matches "Assemblies", "Assemblies:Frame" and "Assemblies 2" but
    /// not "AssembliesX". The base is resolved first, so "Assemblies 2" tests the same group.
    /// </summary>
    private static bool IsSheetInGroup(Sheet sheet, string baseSheetName)
    {
        ArgumentNullException.ThrowIfNull(sheet);
        ArgumentException.ThrowIfNullOrWhiteSpace(baseSheetName);

        string resolvedBaseName = ResolveGroupBaseName(baseSheetName);
        return sheet.Name.Equals(resolvedBaseName, StringComparison.OrdinalIgnoreCase)
            || sheet.Name.StartsWith(resolvedBaseName + ":", StringComparison.OrdinalIgnoreCase)
            || sheet.Name.StartsWith(resolvedBaseName + " ", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// ReorderSheet rethrows after aborting its transaction, so any failure ends here and the sheet
    /// stays at its current position.
    /// </summary>
    private static void TryMoveSheetAfter(Sheet sheet, Sheet targetSheet)
    {
        ArgumentNullException.ThrowIfNull(sheet);
        ArgumentNullException.ThrowIfNull(targetSheet);

        try
        {
            ReorderSheet(sheet, targetSheet, placeBefore: false);
        }
        catch
        {
            // Keep generation successful even if the host blocks drawing-sheet reordering.
        }
    }

    private static void TryMoveSheetBefore(Sheet sheet, Sheet targetSheet)
    {
        ArgumentNullException.ThrowIfNull(sheet);
        ArgumentNullException.ThrowIfNull(targetSheet);

        try
        {
            ReorderSheet(sheet, targetSheet, placeBefore: true);
        }
        catch
        {
            // Keep generation successful even if the host blocks drawing-sheet reordering.
        }
    }

    /// <summary>
    /// Moves the sheet's node in the "Model" browser pane next to the target's node, with
    /// placeBefore choosing the side. The move runs in a named transaction so it is one undo step.
    /// On failure the transaction is aborted, leaving no partial change, and the exception goes up
    /// to the Try wrappers.
    /// </summary>
    private static void ReorderSheet(Sheet sheet, Sheet targetSheet, bool placeBefore)
    {
        ArgumentNullException.ThrowIfNull(sheet);
        ArgumentNullException.ThrowIfNull(targetSheet);

        if (ReferenceEquals(sheet, targetSheet))
        {
            return;
        }

        // The sheet's parent is the drawing, and the drawing's parent supplies the transaction
        // manager.
        DrawingDocument drawingDocument = (DrawingDocument)sheet.Parent;
        BrowserPane browserPane = drawingDocument.BrowserPanes["Model"];
        BrowserNode sheetNode = browserPane.GetBrowserNodeFromObject(sheet);
        BrowserNode targetNode = browserPane.GetBrowserNodeFromObject(targetSheet);
        Transaction transaction = sheet.Parent.Parent.TransactionManager.StartTransaction(drawingDocument, "Reorder drawing sheets");
        try
        {
            ((BrowserPaneObject)browserPane).Reorder(targetNode, placeBefore, sheetNode);
            transaction.End();
        }
        catch
        {
            transaction.Abort();
            throw;
        }
    }

    /// <summary>
    /// Adds the iso view at scale 1.0 at the lower-left corner so its unscaled size can be read. It
    /// then picks a scale and re-centres the view so its lower-left corner sits one margin in from
    /// the layout's left and bottom edges.
    /// </summary>
    private DrawingView AddProfilesAssemblyIsoView(
        Sheet profilesSheet,
        AssemblyDocument assemblyDocument,
        LayoutBounds layoutBounds,
        double margin,
        DrawingViewStyleEnum isoViewStyle)
    {
        ArgumentNullException.ThrowIfNull(profilesSheet);
        ArgumentNullException.ThrowIfNull(assemblyDocument);

        double titleBlockWidth = GetTitleBlockWidth(profilesSheet);
        DrawingView isoView = AddIsoView(
            profilesSheet,
            (_Document)assemblyDocument,
            m_host.InventorApp.TransientGeometry.CreatePoint2d(layoutBounds.Left, layoutBounds.Bottom),
            1.0,
            isoViewStyle);
        isoView.Name = "Assembly ISO";

        ViewMetrics metrics = new(isoView.Width, isoView.Height);
        // The width budget is half the title block width, or a quarter of the layout width when
        // the sheet reports no title block width.
        double reservedWidth = titleBlockWidth > 0 ? titleBlockWidth / 2.0 : Math.Max(layoutBounds.Width * 0.25, 0);
        double availableWidth = Math.Max(layoutBounds.Width - (2.0 * margin), 0);

        double availableHeight = Math.Max(layoutBounds.Height / 2.0 - (2.0 * margin), 0);
        // The first width argument is the smaller of budget and free width, each with both margins
        // added; with layout width 40, margin 1 and budget 9 it is min(11, 40) = 11.
        double layoutScale = CalculateSingleViewScale(
            Math.Min(reservedWidth + 2.0 * margin, availableWidth + 2.0 * margin),
            new LayoutBounds(layoutBounds.Left, layoutBounds.Bottom + layoutBounds.Height / 2.0, layoutBounds.Right, layoutBounds.Bottom),
            metrics,
            margin,
            reserveBottomHalf: false);

        // The scale is capped so the view fits the budget: with a budget of 9, a view 30 wide at
        // scale 1.0 is held to 0.3 or less.
        if (metrics.Width > 0 && reservedWidth > 0)
        {
            layoutScale = Math.Min(layoutScale, reservedWidth / metrics.Width);
        }

        // The clamp is applied last, so MinimumScale takes precedence over the width cap.
        layoutScale = Math.Clamp(layoutScale, MinimumScale, MaximumScale);
        isoView.Scale = layoutScale;

        double renderedWidth = metrics.Width * layoutScale;
        double renderedHeight = metrics.Height * layoutScale;
        double isoLeft = layoutBounds.Left + margin;
        double isoBottom = layoutBounds.Bottom + margin;
        // The metrics were taken at scale 1.0, so multiplying by the scale gives the rendered
        // size. For the 30-wide view at 0.3 the centre lies 1 + 9 / 2 = 5.5 from the layout's left
        // edge.
        double isoCenterX = isoLeft + (renderedWidth / 2.0);
        double isoCenterY = isoBottom + (renderedHeight / 2.0);

        isoView.Center = m_host.InventorApp.TransientGeometry.CreatePoint2d(isoCenterX, isoCenterY);
        return isoView;
    }

    /// <summary>
    /// With no iso view the profiles may use the whole layout. Otherwise the bounds are built from
    /// one margin past the iso view's right edge and one margin above its top, each capped at the
    /// layout's edge. A view centred at x 10 with width 8 and margin 1 gives 15.
    /// </summary>
    private static LayoutBounds GetProfilesAreaBounds(
        Sheet profilesSheet,
        LayoutBounds layoutBounds,
        double margin,
        DrawingView? assemblyIsoView)
    {
        ArgumentNullException.ThrowIfNull(profilesSheet);

        if (assemblyIsoView == null)
        {
            return layoutBounds;
        }

        double isoRight = Math.Min(layoutBounds.Right, assemblyIsoView.Center.X + assemblyIsoView.Width / 2.0 + margin);
        double isoTop = Math.Min(layoutBounds.Top, assemblyIsoView.Center.Y + assemblyIsoView.Height / 2.0 + margin);
        return new LayoutBounds(isoRight, layoutBounds.Top, layoutBounds.Right, isoTop);
    }

    /// <summary>
    /// Places as many profiles as fit, starting at startIndex, and returns the index of the first
    /// one not placed. A return equal to startIndex means this sheet took none. Columns span
    /// layoutBounds horizontally, while rows divide the height of profileAreaBounds.
    /// </summary>
    private int PlaceProfileViewsOnSheet(
        DrawingDocument drawingDocument,
        Sheet profilesSheet,
        IReadOnlyList<ProfilePartInfo> profileParts,
        int startIndex,
        LayoutBounds layoutBounds,
        LayoutBounds profileAreaBounds,
        LayoutBounds isoReserved,
        ProfilePlacementOptions placementOptions,
        DrawingViewStyleEnum profileBaseViewStyle,
        int? precisionOverride)
    {
        ArgumentNullException.ThrowIfNull(drawingDocument);
        ArgumentNullException.ThrowIfNull(profilesSheet);
        ArgumentNullException.ThrowIfNull(profileParts);

        if (startIndex >= profileParts.Count)
        {
            return startIndex;
        }

        int remainingProfilesCount = profileParts.Count - startIndex;
        double profilePanelWidth = GetTitleBlockWidth(profilesSheet);
        // Each column is meant to be about one title block wide, or half the layout when there is
        // no title block width.
        double pairTargetWidth = profilePanelWidth > 0 ? profilePanelWidth : (layoutBounds.Width / 2.0);

        m_host.Log(
            $"PlaceProfileViews: layoutBounds W={layoutBounds.Width:F1} H={layoutBounds.Height:F1} " +
            $"profileAreaBounds W={profileAreaBounds.Width:F1} H={profileAreaBounds.Height:F1} " +
            $"isoReserved right={isoReserved.Right:F1} top={isoReserved.Top:F1} " +
            $"pairTargetWidth={pairTargetWidth:F1} remainingCount={remainingProfilesCount}");

        // Try the densest column count first and stop at the first one that places anything.
        int maxColumns = Math.Max(1, (int)Math.Floor(layoutBounds.Width / pairTargetWidth));

        // There are never more columns than profiles left. Layout width 40 and a title block 18
        // wide give floor(40 / 18) = 2 columns. With 5 profiles left and an area 25 high, maxRows
        // is floor(25 / 4) = 6 and rowsNeeded is min(3, 6) = 3, so cells are 20 by about 8.33.
        for (int columnCount = Math.Min(maxColumns, remainingProfilesCount); columnCount >= 1; columnCount--)
        {
            int maxRows = Math.Max(1, (int)Math.Floor(profileAreaBounds.Height / MinimumProfileRowHeight));
            int rowsNeeded = Math.Min((int)Math.Ceiling((double)remainingProfilesCount / columnCount), maxRows);
            double cellWidth = layoutBounds.Width / columnCount;
            double cellHeight = profileAreaBounds.Height / rowsNeeded;

            if (cellWidth <= 0 || cellHeight <= 0)
            {
                continue;
            }

            // Padding is the factor times the shorter cell side, never more than 10% of that side
            // and never negative; for the 20 by 8.33 cell the cap is 0.83.
            double cellPadding = Math.Min(cellWidth, cellHeight) * ProfileGridCellPaddingFactor;
            cellPadding = Math.Min(cellPadding, Math.Min(cellWidth, cellHeight) * 0.10);
            cellPadding = Math.Max(cellPadding, 0.0);

            m_host.Log(
                $"PlaceProfileViews: trying columns={columnCount} rows={rowsNeeded} " +
                $"maxRows={maxRows} cellWidth={cellWidth:F1} cellHeight={cellHeight:F1} " +
                $"cellPadding={cellPadding:F2}");

            int placedCount = 0;
            for (int profileIndex = startIndex; profileIndex < profileParts.Count; profileIndex++)
            {
                // Profiles fill each row left to right, so with 2 columns remainingIndex 3 lands
                // in row 1, column 1. Profiles past rowsNeeded rows are left for a later call.
                int remainingIndex = profileIndex - startIndex;
                int row = remainingIndex / columnCount;
                int column = remainingIndex % columnCount;
                if (row >= rowsNeeded)
                {
                    break;
                }

                double cellLeft = layoutBounds.Left + column * cellWidth + cellPadding;
                double cellRight = layoutBounds.Left + (column + 1) * cellWidth - cellPadding;
                double cellTop = profileAreaBounds.Top - row * cellHeight - cellPadding;
                double cellBottom = profileAreaBounds.Top - (row + 1) * cellHeight + cellPadding;

                // Only the first column can meet the iso view. When a cell's vertical span
                // overlaps the reserved area, its left edge moves to one padding right of that
                // area.
                if (cellTop > isoReserved.Bottom && cellBottom < isoReserved.Top && column == 0)
                {
                    cellLeft = Math.Max(cellLeft, isoReserved.Right + cellPadding);
                }

                ProfileGridCell rowTargets = new(
                    Left: cellLeft,
                    Right: cellRight,
                    Top: cellTop,
                    Bottom: cellBottom);

                // Placement stops at the first profile that fails, so the sorted order is kept
                // across sheets and the profiles already placed still count.
                if (!TryPlaceSingleProfileViewPair(
                    drawingDocument,
                    profilesSheet,
                    profileParts[profileIndex],
                    rowTargets,
                    placementOptions,
                    profileBaseViewStyle,
                    precisionOverride,
                    columnCount == 1))
                {
                    break;
                }

                placedCount++;
            }

            if (placedCount > 0)
            {
                return startIndex + placedCount;
            }
        }

        m_host.Log("PlaceProfileViews: no column count fit — will continue on next sheet.");
        return startIndex;
    }
}
