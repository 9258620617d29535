/*
 * Represents a 2-D point in sheet space. It is used as the placement point passed to
 * PartsLists.Add and as the value of PartsList.Position. X and Y can be read and written one at a
 * time, or read together through GetPointData.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Inventor
{
  /// <summary>A point in space.</summary>
  /// <remarks>
  /// <para>A 2-D <b>Point</b> object represents a position in 2-D space. 2-D points are used to represent 2-D positions within a drawing document. 3-D points are also used on the edges of parts to define the end points of an edge.</para>
  /// </remarks>
  [CompilerGenerated]
  [DefaultMember("GetPointData")]
  [Guid("CB69F173-558E-11D3-B793-0060B0F159EF")]
  [ComImport]
  [InterfaceType((short) 2)]
  public interface Point2d
  {
    /// <summary>
    /// Like Point.GetPointData, this passes the coordinates by reference as a SAFEARRAY of doubles,
    /// and the array passed in may be replaced by the one returned. Because it sits at DispId 0 and
    /// is the default member, late-bound code that invokes the point itself runs this method.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
    [DispId(0)]
    void GetPointData([In, Out, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)] ref double[] Coords);

    /// <summary>
    /// Placeholder that reserves one slot of the COM interface layout between GetPointData and X.
    /// It is not a member to call.
    /// </summary>
    [SpecialName]
    void _VtblGap1_1();

    /// <summary>The <b>X</b> value of the point.</summary>
    /// <remarks>
    /// <para>The <b>X</b> property sets or gets the <b>X</b> coordinate of the point.</para>
    /// 
    /// <blockquote><b>Note:</b>&nbsp;&nbsp;Returns or accepts <i>XValue</i> as <b>Double</b>, a measurement value in centimeters. API configuration and coding environment can affect these measurement values.</blockquote>
    /// </remarks>
    [DispId(67111347)]
    double X { [DispId(67111347), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; [DispId(67111347), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set; }

    /// <summary>The <b>Y</b> value of the point.</summary>
    /// <remarks>
    /// <para>The <b>Y</b> property sets or gets the <b>Y</b> coordinate of the point.</para>
    /// 
    /// <blockquote><b>Note:</b>&nbsp;&nbsp;Returns or accepts <i>YValue</i> as <b>Double</b>, a measurement value in centimeters. API configuration and coding environment can affect these measurement values.</blockquote>
    /// </remarks>
    [DispId(67111348)]
    double Y { [DispId(67111348), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; [DispId(67111348), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set; }
  }
}
