/*
 * Presents a set of drawing curves as an enumerable COM dispatch collection with Item as its
 * default member, so results can be walked with foreach.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Inventor
{
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[Guid("E49C9290-6D71-4C14-8B15-3595306A49D6")]
	[DefaultMember("Item")]
	public interface DrawingCurvesEnumerator : IEnumerable
	{
		[SpecialName]
		void _VtblGap1_4();

		/// <summary>
		/// The enumerator marshaler turns the IEnumVARIANT returned by DispId -4 into a .NET
		/// IEnumerator, so each element arrives as an object that must be cast to a drawing curve.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(-4)]
		[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
		new IEnumerator GetEnumerator();
	}
}
