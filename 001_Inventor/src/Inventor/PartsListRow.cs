/*
 * Represents one row of a parts-list table. Its cells are reached through an object-typed indexer,
 * Visible shows or hides the row, and Parent leads back to the owning PartsList. ReferencedRows
 * returns the rows related to this one as an untyped ObjectsEnumerator, whose items must be cast
 * before use.
 */
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Inventor
{
  /// <summary>Represents a row in a parts list.</summary>
  /// <remarks>
  /// <para>A <b>PartsListRow</b> object represents a single row in a parts list. It provides access to all the cells in that row, via an aray of cells. The first member of the array <b>(0)</b> is the Item number. Third member of the array<b>(2)</b> is the name of the part file.</para>
  /// </remarks>
  [CompilerGenerated]
  [Guid("A907AE8F-A78F-11D5-8DF8-0010B541CAA8")]
  [ComImport]
  [InterfaceType((short) 2)]
  public interface PartsListRow
    : IEnumerable
  {
    /// <summary>
    /// Placeholder that reserves two slots of the COM interface layout before Parent. It is not a
    /// member to call.
    /// </summary>
    [SpecialName]
    void _VtblGap1_2();

    /// <summary>
    /// Returns the PartsList that owns the row, so code holding only a row can still reach the
    /// table's columns, its position or its Delete method.
    /// </summary>
    [DispId(2130706434)]
    PartsList Parent { [DispId(2130706434), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.Interface)] get; }

    /// <summary>
    /// As with the column indexer, the index travels as a VARIANT and is checked only by the CAD
    /// program at call time. The cell it returns is read or edited through PartsListCell.Value.
    /// </summary>
    [DispId(0)]
    PartsListCell this [[In, MarshalAs(UnmanagedType.Struct)] object Index] { [DispId(0), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)][return: MarshalAs(UnmanagedType.Interface)] get; }

    /// <summary>
    /// Placeholder that reserves six slots of the COM interface layout before Visible. It is not a
    /// member to call.
    /// </summary>
    [SpecialName]
    void _VtblGap2_6();

    /// <summary>Visibility of a parts list row.</summary>
    /// <remarks>
    /// <para>The <b>Visible</b> property designates whether a parts list row is visible or not.</para>
    /// </remarks>
    [DispId(117445124)]
    bool Visible {
      [DispId(117445124), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get;
      [DispId(117445124), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set;
    }

    /// <summary>
    /// Placeholder that reserves four slots of the COM interface layout before ReferencedRows. It
    /// is not a member to call.
    /// </summary>
    [SpecialName]
    void _VtblGap3_4();

    /// <summary>
    /// The items come back as plain objects through ObjectsEnumerator, so each one must be cast to
    /// PartsListRow or another expected interface before use.
    /// </summary>
    [DispId(117445131)]
    ObjectsEnumerator ReferencedRows { [DispId(117445131), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.Interface)] get; }
  }
}
