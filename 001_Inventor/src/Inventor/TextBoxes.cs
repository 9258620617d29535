/*
 * Offers foreach enumeration over a COM collection of text boxes. Only GetEnumerator is declared,
 * so each text box is reached by walking the collection.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Inventor
{
    /// <summary>
    /// A collection of text box objects.
    /// </summary>
    [InterfaceType((short)2)]
    [DefaultMember("Item")]
    [Guid("A907AE97-A78F-11D5-8DF8-0010B541CAA8")]
    [ComImport]
    public interface TextBoxes : System.Collections.IEnumerable {
        /// <summary>
        /// Placeholder that keeps GetEnumerator at its declared position.
        /// </summary>
        void _VtblGap1_4();

        /// <summary>
        /// DispId -4 marks the standard enumerator member, and the marshaler adapts the COM
        /// enumerator to IEnumerator.
        /// </summary>
        [DispId(-4)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new System.Collections.IEnumerator GetEnumerator();
    }
}
