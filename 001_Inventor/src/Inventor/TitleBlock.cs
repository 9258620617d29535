/*
 * Represents one COM title block placed in a drawing. Prompted fields are edited by pairing it
 * with TextBox objects: GetResultText reads the current value for a prompt and SetPromptResultText
 * writes a new one. Definition reaches the title block definition, RangeBox gives its extent and
 * Delete removes it. Because a mismatched value is dropped without an error, reading the value
 * back after setting it is the way to confirm the change.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Inventor
{
    /// <summary>
    /// A title block object.
    /// </summary>
    [InterfaceType((short)2)]
    [Guid("A907AEB9-A78F-11D5-8DF8-0010B541CAA8")]
    [ComImport]
    public interface TitleBlock {
        /// <summary>
        /// Placeholder that keeps Definition at its declared position.
        /// </summary>
        void _VtblGap1_3();

        /// <summary>
        /// Returns a reference title block definition.  An error will occur
        /// if this object was not retrieved in the context of editing a
        /// title block.  This returns the definition regardless of whether
        /// the referenced file exists.
        /// </summary>
        [DispId(117447425)]
        TitleBlockDefinition Definition
        {
            // Because this getter can raise a COM error outside title block editing, callers that
            // only need prompt values can use GetResultText instead.
            [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
            [DispId(117447425)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// Placeholder between Definition and Delete, kept for member order.
        /// </summary>
        void _VtblGap2_3();

        /// <summary>
        /// Delete this title block object.
        /// </summary>
        [DispId(117447428)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        void Delete();

        /// <summary>
        /// Get the current text associated with the prompted entry.
        /// </summary>
        [DispId(117447430)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetResultText([In][MarshalAs(UnmanagedType.Interface)] TextBox DefinitionText);

        /// <summary>
        /// Set the result text value for a prompted entry.  If the NewValue
        /// does not match the type for the entry, it is rejected with no
        /// error.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(117447431)]
        void SetPromptResultText([In][MarshalAs(UnmanagedType.Interface)] TextBox DefinitionText, [In][MarshalAs(UnmanagedType.BStr)] string NewValue);

        /// <summary>
        /// Placeholder that keeps RangeBox after SetPromptResultText in the declared order.
        /// </summary>
        void _VtblGap3_2();

        /// <summary>
        /// Specifies the minimum and maximum x- and y- coordinates of the
        /// objects in the title block.
        /// </summary>
        [DispId(117447433)]
        Box2d RangeBox
        {
            // The width follows as the maximum x minus the minimum x. For example, a minimum x of
            // 2 and a maximum x of 19 give a width of 17.
            [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
            [DispId(117447433)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }
}
