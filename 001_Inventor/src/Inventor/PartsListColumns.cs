/*
 * Collection of a parts list's columns, reached through PartsList.PartsListColumns. It offers an
 * indexer and Count, and because it is an IEnumerable it can also be walked with foreach.
 */
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Inventor
{
  /// <summary>A collection object with the columns of parts list.</summary>
  /// <remarks>
  /// <para>The <b>PartsListColumns</b> object represents a collection of all the columns in a parts list. The first member of the collection is always the column with the headings in it.</para>
  /// </remarks>
  [CompilerGenerated]
  [Guid("A907AE89-A78F-11D5-8DF8-0010B541CAA8")]
  [ComImport]
  [InterfaceType((short) 2)]
  public interface PartsListColumns
    : IEnumerable
  {
    /// <summary>
    /// Placeholder that reserves two slots of the COM interface layout before the indexer. It is
    /// not a member to call.
    /// </summary>
    [SpecialName]
    void _VtblGap1_2();

    /// <summary>
    /// The index is an object marshaled as a VARIANT, so the compiler accepts any value. An index
    /// the CAD program does not accept fails only when the call is made.
    /// </summary>
    [DispId(0)]
    PartsListColumn this [[In, MarshalAs(UnmanagedType.Struct)] object Index] { [DispId(0), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)][return: MarshalAs(UnmanagedType.Interface)] get; }

    [DispId(2130706438)]
    int Count { [DispId(2130706438), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; }
  }
}
