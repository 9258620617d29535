/*
 * Exposes a read-only COM collection of untyped objects that callers walk by index up to Count or
 * with foreach. PartsListRow.ReferencedRows returns one.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Inventor
{
  [CompilerGenerated]
  [Guid("A94DCF5E-90E9-4F60-BB55-F65B4618ECD5")]
  [ComImport]
  [InterfaceType((short) 2)]
  public interface ObjectsEnumerator : IEnumerable
  {
    /// <summary>
    /// This is the default member. Each item comes back as an IDispatch object, so callers must
    /// cast it to the interface they expect before using it.
    /// </summary>
    [DispId(0)]
    object this[[In] int Index] { [DispId(0), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }

    [SpecialName]
    void _VtblGap1_1();

    [DispId(2130706438)]
    int Count { [DispId(2130706438), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; }
  }
}
