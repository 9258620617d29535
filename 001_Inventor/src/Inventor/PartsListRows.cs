/*
 * Collection of a parts list's rows, reached through PartsList.PartsListRows. Only enumeration is
 * declared here, so code using this interface visits the rows with foreach rather than by index.
 */
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Inventor
{
  /// <summary>A collection object with the rows of parts list.</summary>
  /// <remarks>
  /// <para>The <b>PartsListRows</b> object represents a collection of all the rows in a parts list. The first member of the collection is always the row with the headings in it.</para>
  /// </remarks>
  [CompilerGenerated]
  [Guid("A907AE8D-A78F-11D5-8DF8-0010B541CAA8")]
  [ComImport]
  [InterfaceType((short) 2)]
  [DefaultMember("Item")]
  public interface PartsListRows : IEnumerable
  {
    /// <summary>
    /// Placeholder that reserves four slots of the COM interface layout before GetEnumerator. It is
    /// not a member to call.
    /// </summary>
    [SpecialName]
    void _VtblGap1_4();

    /// <summary>
    /// DispId -4 is the standard COM enumerator member. The custom marshaler turns the CAD
    /// program's IEnumVARIANT into a managed IEnumerator, which is what lets foreach run over the
    /// rows.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
    [DispId(-4)]
    [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
    new IEnumerator GetEnumerator();
  }
}
