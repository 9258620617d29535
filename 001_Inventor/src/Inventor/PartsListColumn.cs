/*
 * Represents one column of a parts-list table. Only its heading text, Title, is declared here, and
 * it can be both read and written through IDispatch. Columns are taken from the PartsListColumns
 * indexer of a PartsList, where the first member holds the headings.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Inventor
{
  /// <summary>Represents a column in a parts list.</summary>
  /// <remarks>
  /// <para>A <b>PartsListColumn</b> object represents a single column in a parts list. It provides access to all the cells in that column via an array of cells.  The first member of the array<b>(0)</b> is the title of the column, which should not be edited.</para>
  /// </remarks>
  [CompilerGenerated]
  [Guid("A907AE8B-A78F-11D5-8DF8-0010B541CAA8")]
  [ComImport]
  [InterfaceType((short) 2)]
  public interface PartsListColumn
  {
    /// <summary>
    /// Placeholder that reserves three slots of the COM interface layout before Title. It is not a
    /// member to call.
    /// </summary>
    [SpecialName]
    void _VtblGap1_3();

    /// <summary>Title of the parts list column.</summary>
    /// <remarks>
    /// <para>The <b>Title</b> property defines the title of the parts list column.</para>
    /// </remarks>
    [DispId(117444609)]
    string Title {
      // Returns the heading text as shown in the table. Matching on this text is how a column can
      // be located by name instead of by position.
      [DispId(117444609), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.BStr)] get;
      // Assigning passes the new heading in as a BStr, and the new heading shows in the table's
      // header.
      [DispId(117444609), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [param: In, MarshalAs(UnmanagedType.BStr)] set;
    }
  }
}
