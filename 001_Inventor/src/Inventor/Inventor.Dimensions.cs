/*
 * Declares COM dispatch interfaces through which the add-in drives the host's dimension objects.
 * The enumerator hands out general dimensions by index or through foreach. A linear dimension
 * exposes its measured value, formatting, extension lines and the two geometry intents it is
 * attached to. The map and collection interfaces pass names with values, and objects, back to the
 * host. Every member is called through IDispatch by its DispId, so each DispId and GUID must match
 * the host's type library.
 */
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Inventor
{
    /// <summary>
    /// The Guid names the host's dispatch interface; objects the host returns are cast to it.
    /// </summary>
    [ComImport, Guid("294E366C-86B9-4CF7-9CF9-10D83787D2A6")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface GeneralDimensionsEnumerator : System.Collections.IEnumerable
    {
        [DispId(2130706438)]
        int Count { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(2130706438)] get; }
        /// <summary>
        /// DispId 0 is the COM default member, so this indexer binds to the enumerator's default
        /// property, and each item is marshaled back as a COM interface pointer.
        /// </summary>
        [DispId(0)]
        GeneralDimension this[[In] int Index] { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }

    [ComImport, Guid("56B990B9-D25A-436F-A652-1D21EC739C57")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface GeometryIntent
    {
        /// <summary>
        /// Geometry is returned as a bare IDispatch object, so callers must cast it or late-bind it
        /// to whatever type they expect.
        /// </summary>
        [DispId(117474049)]
        object Geometry { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(117474049)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }
        [DispId(117474052)]
        Point2d PointOnSheet { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(117474052)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }

    [ComImport, Guid("B0E8CB6F-9451-4AFC-B8D3-A157ACDCBB0F")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface LinearGeneralDimension
    {
        /// <summary>
        /// ModelValue has only a getter, so the measured value can be read but not written through
        /// this interface.
        /// </summary>
        [DispId(117454850)]
        double ModelValue { [DispId(117454850), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)] get; }
        [DispId(117454852)]
        int Precision { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(117454852)] get; [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(117454852)] set; }
        [DispId(117454853)]
        DimensionText Text { [DispId(117454853), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get; [DispId(117454853), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.Interface)] set; }
        /// <summary>
        /// Delete, ShowAllExtensionLines and CenterText act on the host object directly and return
        /// nothing the caller can check.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(117454855)]
        void Delete();
        [DispId(117456897)]
        bool ArrowheadsInside { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(117456897)] get; [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(117456897)] set; }
        [DispId(117456898)]
        DimensionStyle Style { [DispId(117456898), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get; [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(117456898)] [param: MarshalAs(UnmanagedType.Interface), In] set; }
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(117456908)]
        void ShowAllExtensionLines();
        [DispId(117474561)]
        GeometryIntent IntentOne { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(117474561)] [return: MarshalAs(UnmanagedType.Interface)] get; [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(117474561)] [param: In, MarshalAs(UnmanagedType.Interface)] set; }
        /// <summary>
        /// Declaring the setter before the getter changes nothing, because both accessors bind by
        /// the same DispId.
        /// </summary>
        [DispId(117474562)]
        GeometryIntent IntentTwo { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(117474562)] [param: In, MarshalAs(UnmanagedType.Interface)] set; [DispId(117474562), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(117474565)]
        void CenterText();
        [DispId(117474570)]
        bool ExtensionLineOneVisible { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(117474570)] get; [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(117474570)] set; }
        [DispId(117474571)]
        bool ExtensionLineTwoVisible { [DispId(117474571), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)] get; [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(117474571)] set; }
    }

    /// <summary>
    /// Inheriting IEnumerable lets callers run foreach over the map, with the runtime fetching the
    /// host's enumerator.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), Guid("6BA435DD-BBD6-11D4-8DE6-0010B541CAA8")]
    public interface NameValueMap : System.Collections.IEnumerable
    {
        /// <summary>
        /// The name is passed as a BSTR and the value as a VARIANT, so any value the interop
        /// marshaler can convert to a VARIANT may be stored.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(50351105)]
        void Add([In][MarshalAs(UnmanagedType.BStr)] string Name, [In][MarshalAs(UnmanagedType.Struct)] object Value);
    }

    /// <summary>
    /// Unlike the name map, this collection holds bare objects, and Count uses the same DispId as
    /// the dimension enumerator's Count.
    /// </summary>
    [ComImport, DefaultMember("Item"), Guid("6939FFDD-BA10-11D2-B779-0060B0F159EF"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ObjectCollection : System.Collections.IEnumerable
    {
        [DispId(2130706438)]
        int Count { [DispId(2130706438), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)] get; }
        /// <summary>
        /// Each item is passed to the host as an IDispatch pointer, so whatever is added must be
        /// reachable through IDispatch.
        /// </summary>
        [DispId(2130706446), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        void Add([In][MarshalAs(UnmanagedType.IDispatch)] object Object);
    }
}
