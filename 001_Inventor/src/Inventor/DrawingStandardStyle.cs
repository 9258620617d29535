/*
 * Describes a drafting standard style as a COM dispatch interface exposing its preset scales for
 * reading and writing.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Inventor
{
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[Guid("55DBDB4E-BC61-4D53-84F6-86CF24267DD8")]
	public interface DrawingStandardStyle
	{
		[SpecialName]
		void _VtblGap1_61();

		/// <summary>
		/// PresetScales travels as a VARIANT both ways, so reads return a plain object and writes
		/// accept whatever value the caller boxes into one.
		/// </summary>
		[DispId(117454108)]
		[return: MarshalAs(UnmanagedType.Struct)]
		object PresetScales { get; [param: In][param: MarshalAs(UnmanagedType.Struct)] set; }
	}
}
