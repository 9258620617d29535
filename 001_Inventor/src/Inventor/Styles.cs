/*
 * Gives a foreach-capable view of a COM collection of styles. Only GetEnumerator is declared, so
 * walking the collection is the only way this interface reaches each Style.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Inventor
{
    /// <summary>
    /// Collection of Style objects.
    /// </summary>
    [InterfaceType((short)2)]
    [DefaultMember("Item")]
    [Guid("3CF51EB9-B426-482F-98B0-8CE17BDCDEED")]
    [ComImport]
    public interface Styles : System.Collections.IEnumerable {
        /// <summary>
        /// Placeholder that keeps GetEnumerator at its declared position.
        /// </summary>
        void _VtblGap1_4();

        /// <summary>
        /// Returns the styles through the new-enum dispatch identifier, adapted to an IEnumerator
        /// by the custom marshaler.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new System.Collections.IEnumerator GetEnumerator();
    }
}
