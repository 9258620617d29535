/*
 * Describes one segment of a drawing curve as a COM dispatch interface, so managed code reads its
 * parent curve, its two end points and its geometry through late-bound calls matched by DispId.
 * Geometry comes back as an untyped dispatch object, and GeometryType reports which
 * Curve2dTypeEnum kind it is, so a cast can be chosen from it.
 */
using Inventor;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Inventor
{
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[Guid("EEE9F58F-FD0B-4862-AE21-BAE203DFE23E")]
	public interface DrawingCurveSegment
	{
		/// <summary>
		/// Reserves two vtable slots so Parent and the members after it keep their positions in the
		/// COM interface's layout.
		/// </summary>
		[SpecialName]
		void _VtblGap1_2();

		[DispId(2130706434)]
		[return: MarshalAs(UnmanagedType.Interface)]
		DrawingCurve Parent { get; }

		[SpecialName]
		void _VtblGap2_5();

		[DispId(117478146)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Point2d StartPoint { get; }

		[DispId(117478147)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Point2d EndPoint { get; }

		[DispId(117478148)]
		[return: MarshalAs(UnmanagedType.IDispatch)]
		object Geometry { get; }

		[DispId(117478149)]
		Curve2dTypeEnum GeometryType { get; }
	}
}
