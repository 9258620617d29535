/*
 * Exposes a drawing curve's segments as an enumerable COM collection whose default member is Item,
 * so managed code can index it or walk it with foreach.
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
	[Guid("D05367DD-3A18-47DC-A618-7550582CEEDA")]
	[DefaultMember("Item")]
	public interface DrawingCurveSegments : IEnumerable
	{
		[SpecialName]
		void _VtblGap1_4();

		/// <summary>
		/// DispId -4 is the standard new-enum member; the custom marshaler wraps the COM
		/// IEnumVARIANT it returns as a .NET IEnumerator, which is what lets foreach iterate the
		/// segments.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(-4)]
		[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
		new IEnumerator GetEnumerator();
	}
}
