/*
 * Represents the collection of parts lists on a sheet or drawing. Callers can count existing
 * tables, take one by an int index, or walk them with foreach. Add places a new table and returns
 * the created PartsList for further editing. It takes the view or model as an IDispatch object and
 * a Point2d placement point. Its level and numbering scheme are optional, and the section count
 * and wrap-left flag default to 1 and true.
 */
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Inventor
{
  /// <summary>Represents the collection of all PartList objects within a sheet or drawing.</summary>
  /// <remarks>
  /// <para>A <b>PartsLists</b> object is a collection of all the part lists in a drawing or drawing sheet.</para>
  /// </remarks>
  [CompilerGenerated]
  [Guid("A907AE85-A78F-11D5-8DF8-0010B541CAA8")]
  [ComImport]
  [InterfaceType((short) 2)]
  public interface PartsLists : IEnumerable
  {
    /// <summary>
    /// Placeholder that reserves two slots of the COM interface layout before the indexer. It is
    /// not a member to call.
    /// </summary>
    [SpecialName]
    void _VtblGap1_2();

    /// <summary>
    /// Here the index is a plain int rather than the VARIANT used by the row and column indexers,
    /// so only numeric positions can be passed.
    /// </summary>
    [DispId(0)]
    PartsList this [[In] int Index] { [DispId(0), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)][return: MarshalAs(UnmanagedType.Interface)] get; }

    [DispId(2130706438)]
    int Count { [DispId(2130706438), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; }

    /// <summary>
    /// Uses the same enumeration bridge as PartsListRows: DispId -4 with a custom marshaler that
    /// converts IEnumVARIANT to IEnumerator so foreach works.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
    [DispId(-4)]
    [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
    new IEnumerator GetEnumerator();

    /// <summary>Adds a Parts List to a drawing.</summary>
    /// <remarks>
    /// <para>The <b>Add</b> method adds a <b>PartsList</b> to a drawing document. You can add a <b>PartsList</b> to a drawing document only.</para>
    /// 
    /// <blockquote><b>MOD014319 </b>kStructured and kPartsOnly are valid options as <i>Level</i> argument.  If the input is invalid, it will default kStructured.</blockquote>
    /// </remarks>
    [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
    [DispId(117443841)]
    [return: MarshalAs(UnmanagedType.Interface)]
    PartsList Add(
      [In] [MarshalAs(UnmanagedType.IDispatch)] object ViewOrModel,
      [In] [MarshalAs(UnmanagedType.Interface)] Point2d PlacementPoint,
      [In, Optional, DefaultParameterValue(PartsListLevelEnum.kStructured)] PartsListLevelEnum Level,
      [In, Optional] [MarshalAs(UnmanagedType.Struct)] object NumberingScheme,
      [In] int NumberOfSections = 1,
      [In] bool WrapLeft = true);
  }
}
