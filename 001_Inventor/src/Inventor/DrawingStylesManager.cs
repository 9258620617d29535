/*
 * Reaches a drawing's styles through a COM dispatch interface: the active drafting standard, which
 * can be read or replaced, and the full styles collection.
 */
using Inventor;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Inventor
{
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[Guid("1A58DFEF-0B8C-44DF-97AF-4DAC85734B04")]
	public interface DrawingStylesManager
	{
		[SpecialName]
		void _VtblGap1_6();

		/// <summary>
		/// The setter takes a DrawingStandardStyle interface pointer, so the active standard can be
		/// replaced as well as read; the value crosses as an interface in both directions.
		/// </summary>
		[DispId(117453572)]
		[return: MarshalAs(UnmanagedType.Interface)]
		DrawingStandardStyle ActiveStandardStyle { get; [param: In][param: MarshalAs(UnmanagedType.Interface)] set; }

		[SpecialName]
		void _VtblGap2_2();

		[DispId(117453575)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Styles Styles { get; }
	}
}
