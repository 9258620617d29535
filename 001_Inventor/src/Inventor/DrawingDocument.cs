/*
 * Declares the drawing document as a COM dispatch interface through which the add-in reaches the
 * active sheet and the sheet list, border and title block definitions, the styles manager, the
 * selection set, browser panes and units of measure. Every property and method is a late-bound
 * call routed by its DispId, and the gap members reserve runs of slots so the declared members
 * stay at their layout positions. The same interface also carries the document-level actions:
 * recomputing with Update or Update2, reading or setting Dirty, closing, and saving a DWG copy.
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
	[Guid("29F0D467-C114-11D2-B77F-0060B0F159EF")]
	[DefaultMember("Type")]
	public interface DrawingDocument : _DrawingDocument
	{
		/// <summary>
		/// DispId 0 makes Type the default value member, matching the DefaultMember attribute, so a
		/// late-bound read of the document itself yields its ObjectTypeEnum.
		/// </summary>
		[DispId(0)] new ObjectTypeEnum Type { get; }

		[SpecialName]
		void _VtblGap1_2();

		/// <summary>
		/// Readable and writable; the name crosses as a BSTR in both directions.
		/// </summary>
		[DispId(50332161)]
		[return: MarshalAs(UnmanagedType.BStr)]
		new string DisplayName { get; [param: In][param: MarshalAs(UnmanagedType.BStr)] set; }

		[SpecialName]
		void _VtblGap2_14();

		/// <summary>
		/// SkipSave defaults to false, so a bare Close() passes false to the application.
		/// </summary>
		[DispId(50332167)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		new void Close([In] bool SkipSave = false);

		[SpecialName]
		void _VtblGap3_1();

		/// <summary>
		/// Has a setter as well as a getter, so the flag can be both read and assigned from managed
		/// code.
		/// </summary>
		[DispId(50332168)]
		new bool Dirty { get; [param: In] set; }

		[SpecialName]
		void _VtblGap4_36();

		[DispId(50332203)]
		[return: MarshalAs(UnmanagedType.Interface)]
		UnitsOfMeasure UnitsOfMeasure { get; }

		[SpecialName]
		void _VtblGap5_1();

		[DispId(50332206)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		new void Update();

		/// <summary>
		/// Unlike Update, which takes nothing and returns nothing, Update2 returns a bool and
		/// passes true for AcceptErrorsAndContinue when called without arguments.
		/// </summary>
		[DispId(50332235)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		bool Update2([In] bool AcceptErrorsAndContinue = true);

		[SpecialName]
		void _VtblGap6_6();

		[DispId(50332215)]
		[return: MarshalAs(UnmanagedType.Interface)]
		BrowserPanes BrowserPanes { get; }

		[SpecialName]
		void _VtblGap7_1();

		[DispId(50332218)]
		[return: MarshalAs(UnmanagedType.Interface)]
		new SelectSet SelectSet { get; }

		/// <summary>
		/// Reserves 49 slots, the largest run here, so ActiveSheet and the drawing members after it
		/// keep their positions.
		/// </summary>
		[SpecialName]
		void _VtblGap8_49();

		[DispId(117440770)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Sheet ActiveSheet { get; }

		[DispId(117440771)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Sheets Sheets { get; }

		[SpecialName]
		void _VtblGap9_1();

		[DispId(117440774)]
		[return: MarshalAs(UnmanagedType.Interface)]
		BorderDefinitions BorderDefinitions { get; }

		[DispId(117440775)]
		[return: MarshalAs(UnmanagedType.Interface)]
		TitleBlockDefinitions TitleBlockDefinitions { get; }

		[SpecialName]
		void _VtblGap10_3();

		[DispId(117440781)]
		[return: MarshalAs(UnmanagedType.Interface)]
		DrawingStylesManager StylesManager { get; }

		[SpecialName]
		void _VtblGap11_7();

		/// <summary>
		/// Both arguments are required: the path is marshaled as a BSTR, and SaveCopyAs is passed
		/// through as a bool with no default.
		/// </summary>
		[DispId(117440789)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void SaveAsInventorDWG([In][MarshalAs(UnmanagedType.BStr)] string FullFileName, [In] bool SaveCopyAs);
	}
}
