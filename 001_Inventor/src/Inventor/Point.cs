/*
 * Represents a 3-D point whose X, Y and Z can each be read and written. GetPointData fills a
 * double array with all the coordinates in one call. GetPointData sits at DispId 0 and is the
 * default member.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Inventor
{
  [CompilerGenerated]
  [Guid("CB69F172-558E-11D3-B793-0060B0F159EF")]
  [ComImport]
  [InterfaceType((short) 2)]
  [DefaultMember("GetPointData")]
  public interface Point
  {
    /// <summary>
    /// The array is passed by reference as a SAFEARRAY of doubles, marshaled in both directions.
    /// The caller's reference may be replaced by the array the CAD program returns, so read the
    /// coordinates from the variable after the call.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
    [DispId(0)]
    void GetPointData(
      [In, Out, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)] ref double[] Coords);

    /// <summary>
    /// Placeholder that reserves one slot of the COM interface layout between GetPointData and X.
    /// It is not a member to call.
    /// </summary>
    [SpecialName]
    void _VtblGap1_1();

    [DispId(67111219)]
    double X { [DispId(67111219), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; [DispId(67111219), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set; }

    [DispId(67111220)]
    double Y { [DispId(67111220), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; [DispId(67111220), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set; }

    [DispId(67111221)]
    double Z { [DispId(67111221), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; [DispId(67111221), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set; }
  }
}
