/*
 * Represents a single COM text box whose FormattedText can be read and written. TitleBlock takes
 * TextBox objects as the keys that pick out which prompted entry to read or set.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Inventor
{
    /// <summary>
    /// A text box object.
    /// </summary>
    [InterfaceType((short)2)]
    [Guid("A907AE99-A78F-11D5-8DF8-0010B541CAA8")]
    [ComImport]
    public interface TextBox {
        /// <summary>
        /// Placeholder that keeps FormattedText at its declared position.
        /// </summary>
        void _VtblGap1_3();

        /// <summary>
        /// Set or retrieve the text and text properties for a text box at a
        /// specified index.
        /// 
        /// This property follows the OLE standard for formatted text.
        /// Formatting is communicated in embedded formatted text with format
        /// codes that match the typesetting system.  For global
        /// documentation of the text formatting codes, see the Inventor
        /// style help.
        /// </summary>
        [DispId(117445889)]
        string FormattedText
        {
            // The string returned includes any embedded format codes, so it can differ from the
            // plain text a user sees.
            [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
            [DispId(117445889)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            // The value is passed in as a BSTR, and any format codes in it are part of what gets
            // set.
            [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
            [DispId(117445889)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
    }
}
