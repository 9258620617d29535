/*
 * Exposes a drawing sketch as a COM dispatch interface whose default member is its object type,
 * giving access to the sketch's text boxes.
 */
using Inventor;
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Inventor
{
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[Guid("1644E1D5-9BD5-11D5-8DF7-0010B541CAA8")]
	[DefaultMember("Type")]
	public interface DrawingSketch
	{
		[DispId(0)]
		ObjectTypeEnum Type { get; }

		/// <summary>
		/// Reserves eighteen slots so TextBoxes keeps its COM position.
		/// </summary>
		[SpecialName]
		void _VtblGap1_18();

		[DispId(83890716)]
		[return: MarshalAs(UnmanagedType.Interface)]
		TextBoxes TextBoxes { get; }
	}
}
