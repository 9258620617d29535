/*
 * Represents one parts-list table placed on a drawing sheet, together with the handles the module
 * uses to work with it. Columns and rows give cell-level reading and editing, Position and
 * RangeBox place and measure the table in sheet space, TableDirection sets its fill layout, and
 * Delete removes it. Every member is reached through IDispatch by DispId, so each property read is
 * a round trip into the CAD program. When looping, keep the rows or columns collection in a local
 * variable instead of reading it again on every pass.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Inventor
{
  /// <summary>Represents a Parts List drawing annotation object.</summary>
  /// <remarks>
  /// <para>A <b>PartsList</b> lists information about a single part (component) or multiple parts in an assembly.</para>
  /// </remarks>
  [CompilerGenerated]
  [Guid("A907AE87-A78F-11D5-8DF8-0010B541CAA8")]
  [ComImport]
  [InterfaceType((short) 2)]
  public interface PartsList
  {
    /// <summary>
    /// Placeholder that reserves five slots of the COM interface layout before PartsListColumns. It
    /// is not a member to call.
    /// </summary>
    [SpecialName]
    void _VtblGap1_5();

    /// <summary>
    /// Starting point for column-wise access, such as finding a column by its title. Used together
    /// with PartsListRows, it lets code address a single cell by row and column.
    /// </summary>
    [DispId(117444097)]
    PartsListColumns PartsListColumns { [DispId(117444097), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.Interface)] get; }

    /// <summary>
    /// Starting point for row-wise access: a row is taken from this collection, and then its cells
    /// are read through the PartsListRow indexer.
    /// </summary>
    [DispId(117444098)]
    PartsListRows PartsListRows { [DispId(117444098), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.Interface)] get; }

    /// <summary>
    /// Placeholder that reserves four slots of the COM interface layout before Delete. It is not a
    /// member to call.
    /// </summary>
    [SpecialName]
    void _VtblGap2_4();

    /// <summary>Deletes this Parts List object.</summary>
    /// <remarks>
    /// <para>The <b>Delete </b>method deletes the part list from the drawing.</para>
    /// </remarks>
    [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
    [DispId(117444100)]
    void Delete();

    /// <summary>
    /// Placeholder that reserves one slot of the COM interface layout before Position. It is not a
    /// member to call.
    /// </summary>
    [SpecialName]
    void _VtblGap3_1();

    /// <summary>Position of a parts list within a sheet.</summary>
    /// <remarks>
    /// <para>The placement point of an annotation. The <b>Position</b> property defines the parts list location.</para>
    /// </remarks>
    [DispId(117444102)]
    Point2d Position {
      // The point comes back as a Point2d interface in sheet coordinates, so its X and Y are in
      // centimeters, like every Point2d.
      [DispId(117444102), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.Interface)] get;
      [DispId(117444102), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [param: In, MarshalAs(UnmanagedType.Interface)] set;
    }

    /// <summary>
    /// Placeholder that reserves four slots of the COM interface layout before TableDirection. It
    /// is not a member to call.
    /// </summary>
    [SpecialName]
    void _VtblGap4_4();

    /// <summary>Determines how the parts list is populated with data.</summary>
    /// <remarks>
    /// <para>The <b>TableDirection</b> property determines how the parts list is populated with data. Bill of materials (BOM) data is inserted into the rows of a parts list, while component data is inserted into the columns of a parts list</para>
    /// </remarks>
    [DispId(117444106)]
    TableDirectionEnum TableDirection {
      [DispId(117444106), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get;
      [DispId(117444106), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set;
    }

    /// <summary>
    /// Placeholder that reserves thirty-four slots of the COM interface layout before RangeBox. It
    /// is not a member to call.
    /// </summary>
    [SpecialName]
    void _VtblGap5_34();

    /// <summary>Gets the range box for a parts list annotation in the sheet space.</summary>
    /// <remarks>
    /// <para>The <b>RangeBox</b> property returns the bounding box of a sheet feature in the sheet's coordinate space.</para>
    /// </remarks>
    [DispId(117444130)]
    Box2d RangeBox { [DispId(117444130), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.Interface)] get; }
  }
}
