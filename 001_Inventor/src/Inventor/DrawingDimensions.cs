/*
 * Gives access to a sheet's dimensions as an enumerable COM collection, reaching the general
 * dimensions and laying out a chosen set of dimensions through Arrange.
 */
using Inventor;
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Inventor
{
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[Guid("FD30DCC9-A6E8-44B1-85B0-D7D8AE1580E5")]
	[DefaultMember("Item")]
	public interface DrawingDimensions : IEnumerable
	{
		[SpecialName]
		void _VtblGap1_5();

		[DispId(117454593)]
		[return: MarshalAs(UnmanagedType.Interface)]
		GeneralDimensions GeneralDimensions { get; }

		[SpecialName]
		void _VtblGap2_3();

		/// <summary>
		/// Arrange takes the dimensions to lay out in an ObjectCollection; ContourEntity is
		/// optional and marshaled as a VARIANT, so when a caller omits it C# passes Type.Missing
		/// instead.
		/// </summary>
		[DispId(117454597)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void Arrange([In][MarshalAs(UnmanagedType.Interface)] ObjectCollection DrawingDimensions, [Optional][In][MarshalAs(UnmanagedType.Struct)] object ContourEntity);
	}
}
