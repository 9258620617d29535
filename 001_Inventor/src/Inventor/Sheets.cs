/*
 * Exposes a COM collection of sheets. A caller can read one sheet by name or by position through
 * the indexer, get the total from Count, or walk every sheet with foreach.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Inventor
{
    /// <summary>
    /// A collection of sheet objects.
    /// </summary>
    [InterfaceType((short)2)]
    [Guid("206B59AF-22A6-11D4-B7A8-0060B0F159EF")]
    [ComImport]
    public interface Sheets : System.Collections.IEnumerable {
        /// <summary>
        /// Gets a Sheet object, given its name or Index value.
        /// </summary>
        [DispId(0)]
        Sheet this[[In][MarshalAs(UnmanagedType.Struct)] object Index]
        {
            // Index is marshaled as a VARIANT, so either a string name or an integer position can
            // be passed through the same indexer.
            [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// Placeholder that holds Count in its declared position after the indexer. Removing or
        /// moving it changes the member order.
        /// </summary>
        void _VtblGap1_1();
        [DispId(2130706438)]
        int Count
        {
            [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
            [DispId(2130706438)]
            get;
        }

        /// <summary>
        /// DispId -4 is the standard new-enum identifier. The custom marshaler wraps the COM
        /// enumerator it returns as an IEnumerator, which is what lets foreach walk the sheets.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new System.Collections.IEnumerator GetEnumerator();
    }
}
