/*
 * Represents a single parts-list cell whose text, Value, is both read and written through
 * IDispatch. Value sits at DispId 0 and is the default member, so late-bound code that reads the
 * cell itself gets its text. Cells are reached through the PartsListRow indexer.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Inventor
{
  /// <summary>Represents a cell within a Parts List Row.</summary>
  /// <remarks>
  /// <para>A <b>PartsListCell</b> represents a single cell within a Parts List Row.</para>
  /// </remarks>
  [CompilerGenerated]
  [Guid("A907AE91-A78F-11D5-8DF8-0010B541CAA8")]
  [ComImport]
  [InterfaceType((short) 2)]
  [DefaultMember("Value")]
  public interface PartsListCell
  {
    /// <summary>
    /// Placeholder that reserves three slots of the COM interface layout before Value. It is not a
    /// member to call.
    /// </summary>
    [SpecialName]
    void _VtblGap1_3();

    /// <summary>Editable contents of a parts list cell.</summary>
    /// <remarks>
    /// <para>The <b>Value</b> property defines the contents of the parts list cell.</para>
    /// </remarks>
    [DispId(0)]
    string Value {
      [DispId(0), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.BStr)] get;
      // Writing replaces the cell's text in the drawing. The string is passed in as a BStr, and a
      // null string marshals as a null BStr.
      [DispId(0), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [param: In, MarshalAs(UnmanagedType.BStr)] set;
    }
  }
}
