/*
 * Declares managed interfaces that the runtime binds to COM objects of the running Inventor
 * application, so the add-on can call them as ordinary C# members. Each interface is tied to its
 * COM counterpart by its GUID and each member by its DispId, so neither can change without
 * breaking the binding. Control flows from a collection or manager
 * object to the item it returns: Documents opens or adds a document, DesignProjectManager yields
 * the active DesignProject, and a DrawingCurve hands out a Curve2dEvaluator for parameter and
 * length queries. Nothing is stored on the managed side, and every property read or method call
 * goes to the application.
 */
using System.Reflection;
using System.Runtime.InteropServices;

namespace Inventor
{
	/// <summary>
	/// Evaluates a drawing curve in its 2D parameter space and is reached through
	/// DrawingCurve.Evaluator2D. Array arguments cross as COM SAFEARRAYs, and because they are ref
	/// with In and Out, the callee can hand back a different array than the one passed.
	/// </summary>
	[ComImport, Guid("5DF860B1-6B16-11d3-B794-0060B0F159EF"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface Curve2dEvaluator
	{
		/// <summary>
		/// Both ends of the parameter range come back through out values in one call, not as a
		/// return value.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime), DispId(67116980), PreserveSig]
		void GetParamExtents(out double MinParam, out double MaxParam);
		/// <summary>
		/// Points, GuessParams and MaxDeviations go in alongside Params and SolTypes, and all are
		/// ref so results come back in them. SolTypes crosses as 32-bit integers (VT_I4) that the
		/// runtime reads as SolutionNatureEnum values.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime), DispId(67116981), PreserveSig]
		void GetParamAtPoint([In, Out, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)] ref double[] Points, [In, Out, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)] ref double[] GuessParams, [In, Out, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)] ref double[] MaxDeviations, [In, Out, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)] ref double[] Params, [In, Out, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_I4)] ref SolutionNatureEnum[] SolTypes);
		/// <summary>
		/// Runs the opposite way to GetParamAtPoint: Params goes in and Points is passed by ref so
		/// the filled coordinate array can be returned in it.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime), DispId(67116982), PreserveSig]
		void GetPointAtParam([In, Out, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)] ref double[] Params, [In, Out, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)] ref double[] Points);
		/// <summary>
		/// Starts at FromParam and moves Length along the curve, returning the reached parameter
		/// through the out value.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime), DispId(67116988), PreserveSig]
		void GetParamAtLength([In] double FromParam, [In] double Length, out double Param);
		/// <summary>
		/// Together with GetParamAtLength, this lets a caller convert between arc length and
		/// parameter in either direction.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime), DispId(67116989), PreserveSig]
		void GetLengthAtParam([In] double FromParam, [In] double ToParam, out double Length);
	}
}
namespace Inventor
{
	/// <summary>
	/// Project settings, reached through DesignProjectManager.ActiveDesignProject. DefaultMember
	/// names Type, so late-bound code that uses the object as a value reads its Type.
	/// </summary>
	[ComImport, Guid("9A14B139-7101-40B1-BD92-B3F9870DC7F0"), InterfaceType(ComInterfaceType.InterfaceIsDual), DefaultMember("Type")]
	public interface DesignProject
	{
		/// <summary>
		/// DispId 0 is the standard COM default-value slot, matching the DefaultMember attribute on
		/// the interface.
		/// </summary>
		[DispId(0)]
		global::Inventor.ObjectTypeEnum Type
		{
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime), DispId(0), PreserveSig]
			get;
		}
		/// <summary>
		/// Folder holding the project's templates. The getter and setter share one DispId, as a COM
		/// property get and put pair do.
		/// </summary>
		[DispId(50379031)]
		string TemplatesPath
		{
			// The string crosses as a COM BSTR, so the runtime converts it to and from a .NET
			// string on each access.
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime), DispId(50379031), PreserveSig]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime), DispId(50379031), PreserveSig]
			[param: In, MarshalAs(UnmanagedType.BStr)]
			set;
		}
	}
}
namespace Inventor
{
	/// <summary>
	/// Entry point for project settings. Read ActiveDesignProject to get from here to
	/// TemplatesPath.
	/// </summary>
	[ComImport, Guid("4A60CB5E-1EE8-4180-A801-194704F3021E"), InterfaceType(ComInterfaceType.InterfaceIsDual), DefaultMember("Type")]
	public interface DesignProjectManager
	{
		[DispId(0)]
		global::Inventor.ObjectTypeEnum Type
		{
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime), DispId(0), PreserveSig]
			get;
		}
		/// <summary>
		/// Returns the application's active project as a COM interface pointer, which the runtime
		/// wraps for managed use.
		/// </summary>
		[DispId(50401026)]
		global::Inventor.DesignProject ActiveDesignProject
		{
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime), DispId(50401026), PreserveSig]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
	}
}
namespace Inventor
{
	/// <summary>
	/// Dimension style with a read/write flag for showing the break symbol.
	/// </summary>
	[ComImport, Guid("3697D2E9-C4C2-4FF5-A60D-F5EC68EACD27"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface DimensionStyle
	{
		/// <summary>
		/// In COM interfaces, a bool marshals as VARIANT_BOOL by default. Getter and setter share
		/// one DispId.
		/// </summary>
		[DispId(117452856)]
		bool ShowBreakSymbol
		{
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime), DispId(117452856), PreserveSig]
			get;
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime), DispId(117452856), PreserveSig]
			set;
		}
	}
}
namespace Inventor
{
	/// <summary>
	/// Read access to a dimension's displayed text.
	/// </summary>
	[ComImport, Guid("AEFA0FB8-139F-469C-8765-26AEA8C0A175"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface DimensionText
	{
		/// <summary>
		/// Only a getter is declared, so through this interface the text can be read but not
		/// changed.
		/// </summary>
		[DispId(117464327)]
		string Text
		{
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime), DispId(117464327), PreserveSig]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}
	}
}
namespace Inventor
{
	/// <summary>
	/// Document interface shared by all kinds, used to activate, save and close a document and to
	/// read its metadata. DocumentType tells which kind it is.
	/// </summary>
	[ComImport, Guid("70109AA1-63C1-11d2-B78B-0060B0EC020B"), InterfaceType(ComInterfaceType.InterfaceIsDual), DefaultMember("Type")]
	public interface Document : _Document
	{
		[DispId(0)]
		global::Inventor.ObjectTypeEnum Type
		{
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime), DispId(0), PreserveSig]
			get;
		}
		/// <summary>
		/// Gives the DocumentTypeEnum value, so callers can branch on the kind of document before
		/// treating it as a drawing.
		/// </summary>
		[DispId(50332172)]
		new global::Inventor.DocumentTypeEnum DocumentType
		{
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime), DispId(50332172), PreserveSig]
			get;
		}
		/// <summary>
		/// Read/write BSTR property; the get and put share one DispId.
		/// </summary>
		[DispId(50332161)]
		new string DisplayName
		{
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime), DispId(50332161), PreserveSig]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime), DispId(50332161), PreserveSig]
			[param: In, MarshalAs(UnmanagedType.BStr)]
			set;
		}
		/// <summary>
		/// Full path of the document file, declared read/write like DisplayName.
		/// </summary>
		[DispId(50332162)]
		new string FullFileName
		{
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime), DispId(50332162), PreserveSig]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime), DispId(50332162), PreserveSig]
			[param: In, MarshalAs(UnmanagedType.BStr)]
			set;
		}
		/// <summary>
		/// Makes this document the application's active document.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime), DispId(50332166), PreserveSig]
		new void Activate();
		/// <summary>
		/// SkipSave defaults to false, so a plain Close() call does not skip saving; pass true to
		/// close without saving.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime), DispId(50332167), PreserveSig]
		new void Close([In] bool SkipSave = false);
		/// <summary>
		/// Both arguments are required. SaveCopyAs chooses between writing a copy to FileName and
		/// saving the document itself under that name.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime), DispId(50332170), PreserveSig]
		new void SaveAs([In, MarshalAs(UnmanagedType.BStr)] string FileName, [In] bool SaveCopyAs);
		/// <summary>
		/// Returns the document's property sets collection as a COM interface.
		/// </summary>
		[DispId(50332191)]
		new global::Inventor.PropertySets PropertySets
		{
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime), DispId(50332191), PreserveSig]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
		/// <summary>
		/// Comes back as an OLE picture interface (stdole.IPictureDisp), not a .NET Image, so
		/// Windows Forms code has to convert it before showing it.
		/// </summary>
		[DispId(50332229)]
		object Thumbnail
		{
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime), DispId(50332229), PreserveSig]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
	}
}
namespace Inventor
{
	/// <summary>
	/// Describes a reference from one document to another: the referenced file's name, the loaded
	/// object, and whether the reference is missing or suppressed.
	/// </summary>
	[ComImport, Guid("D755CFCA-9E02-4A08-AFE8-7178E818C763"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface DocumentDescriptor
	{
		[DispId(50407938)]
		string FullDocumentName
		{
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime), DispId(50407938), PreserveSig]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}
		/// <summary>
		/// Returned as a plain IDispatch object, so callers cast it to a document interface before
		/// using its members.
		/// </summary>
		[DispId(50407939)]
		object ReferencedDocument
		{
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime), DispId(50407939), PreserveSig]
			[return: MarshalAs(UnmanagedType.IDispatch)]
			get;
		}
		/// <summary>
		/// Flags a reference whose file is missing; read it together with FullDocumentName to
		/// report which file.
		/// </summary>
		[DispId(50407943)]
		bool ReferenceMissing
		{
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime), DispId(50407943), PreserveSig]
			get;
		}
		/// <summary>
		/// A separate flag from ReferenceMissing, so a suppressed reference and a missing one are
		/// tested independently.
		/// </summary>
		[DispId(50407945)]
		bool ReferenceSuppressed
		{
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime), DispId(50407945), PreserveSig]
			get;
		}
	}
}
namespace Inventor
{
	/// <summary>
	/// Collection of open documents that can be walked with foreach, and the way to open or create
	/// documents.
	/// </summary>
	[ComImport, Guid("70109AA2-63C1-11d2-B78B-0060B0EC020B"), InterfaceType(ComInterfaceType.InterfaceIsDual), DefaultMember("Item")]
	public interface Documents : global::System.Collections.IEnumerable
	{
		/// <summary>
		/// DispId -4 is COM's standard new-enumerator id. The custom marshaler wraps the returned
		/// IEnumVARIANT as a .NET IEnumerator so foreach works, and new hides the inherited
		/// IEnumerable method with this marshalled one.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime), DispId(-4), PreserveSig]
		[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
		new global::System.Collections.IEnumerator GetEnumerator();
		/// <summary>
		/// Creates a document of DocumentType and returns it as _Document. TemplateFileName and
		/// CreateVisible are optional; CreateVisible defaults to true, so the new document is
		/// visible unless the caller passes false.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime), DispId(50332417), PreserveSig]
		[return: MarshalAs(UnmanagedType.Interface)]
		global::Inventor._Document Add([In] global::Inventor.DocumentTypeEnum DocumentType, [Optional, DefaultParameterValue(""), In, MarshalAs(UnmanagedType.BStr)] string TemplateFileName, [Optional, DefaultParameterValue(true), In] bool CreateVisible);
		/// <summary>
		/// Opens the file at FullDocumentName and returns it as _Document. OpenVisible defaults to
		/// true, so processing meant to stay hidden must pass false explicitly.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime), DispId(50332418), PreserveSig]
		[return: MarshalAs(UnmanagedType.Interface)]
		global::Inventor._Document Open([In, MarshalAs(UnmanagedType.BStr)] string FullDocumentName, [Optional, DefaultParameterValue(true), In] bool OpenVisible);
		global::Inventor.DocumentsEnumerator VisibleDocuments { get; }
	}
}
namespace Inventor
{
	/// <summary>
	/// Parts-list row on a drawing, linked to its underlying BOMRow.
	/// </summary>
	[ComImport, Guid("3538A9B3-0A9F-4B3E-9FC9-3272AB0D7C2B"), InterfaceType(ComInterfaceType.InterfaceIsDual), DefaultMember("Item")]
	public interface DrawingBOMRow : global::System.Collections.IEnumerable
	{
		/// <summary>
		/// Returns the BOMRow that this drawing row shows, as a COM interface.
		/// </summary>
		[DispId(117486852)]
		global::Inventor.BOMRow BOMRow
		{
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime), DispId(117486852), PreserveSig]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
	}
}
namespace Inventor
{
	/// <summary>
	/// A curve in a drawing view. It leads to its view, its source model geometry, a 2D evaluator,
	/// its segments and its classification.
	/// </summary>
	[ComImport, Guid("1C98EA42-27FC-4BFA-84E4-D29C7A11F889"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface DrawingCurve
	{
		/// <summary>
		/// The DrawingView that contains this curve.
		/// </summary>
		[DispId(2130706434)]
		global::Inventor.DrawingView Parent
		{
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime), DispId(2130706434), PreserveSig]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
		/// <summary>
		/// Returned as an IDispatch object, so callers cast it to the geometry interface they
		/// expect.
		/// </summary>
		[DispId(117473793)]
		object ModelGeometry
		{
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime), DispId(117473793), PreserveSig]
			[return: MarshalAs(UnmanagedType.IDispatch)]
			get;
		}
		/// <summary>
		/// Gives the Curve2dEvaluator for this curve, through which parameter-range, point and
		/// length queries are made.
		/// </summary>
		[DispId(117473795)]
		global::Inventor.Curve2dEvaluator Evaluator2D
		{
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime), DispId(117473795), PreserveSig]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
		/// <summary>
		/// Returns the curve's segments collection as a COM interface.
		/// </summary>
		[DispId(117473800)]
		global::Inventor.DrawingCurveSegments Segments
		{
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime), DispId(117473800), PreserveSig]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
		/// <summary>
		/// The curve's projected shape as a Curve2dTypeEnum value, which callers can branch on.
		/// </summary>
		[DispId(117473808)]
		global::Inventor.Curve2dTypeEnum ProjectedCurveType
		{
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime), DispId(117473808), PreserveSig]
			get;
		}
		/// <summary>
		/// Classifies the edge with DrawingEdgeTypeEnum; together with ProjectedCurveType it lets
		/// code choose which curves to process.
		/// </summary>
		[DispId(117473809)]
		global::Inventor.DrawingEdgeTypeEnum EdgeType
		{
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime), DispId(117473809), PreserveSig]
			get;
		}
	}
}
