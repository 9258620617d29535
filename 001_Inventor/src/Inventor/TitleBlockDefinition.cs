/*
 * Represents a COM title block definition, the named, sketch-based template behind placed title
 * blocks. Sketch exposes the DrawingSketch that defines it, and Name identifies it within one
 * file. CopyTo sends the definition to another drawing document and returns a
 * TitleBlockDefinition, and ReplaceExisting decides what happens when the target already has one.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Inventor
{
    /// <summary>
    /// A title block definition object.
    /// </summary>
    [InterfaceType((short)2)]
    [Guid("A907AEB7-A78F-11D5-8DF8-0010B541CAA8")]
    [ComImport]
    public interface TitleBlockDefinition {
        /// <summary>
        /// Placeholder that keeps Sketch at its declared position.
        /// </summary>
        void _VtblGap1_5();

        /// <summary>
        /// Specifies the DrawingSketch object for the sketch that defines
        /// the titleblock.
        /// </summary>
        [DispId(117447174)]
        DrawingSketch Sketch
        {
            // Returns the DrawingSketch that holds the title block's geometry.
            [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
            [DispId(117447174)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// The name only used to identify a definition within a file (not
        /// full path + name) and has the same restrictions as file names,
        /// except that it is case sensitive.
        /// </summary>
        [DispId(117447169)]
        string Name
        {
            // Returns only the short name, not a path.
            [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
            [DispId(117447169)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            // Names are case sensitive, so renaming Main to MAIN gives a distinct name.
            [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
            [DispId(117447169)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// Placeholder between Name and CopyTo. Removing it would shift CopyTo out of its declared
        /// position.
        /// </summary>
        void _VtblGap2_2();

        /// <summary>
        /// Copies the sketch definition (DrawingSketch object) between
        /// documents.  In cases where the definition already exists in the
        /// target document, caller can specify that the existing one should
        /// be replaced.
        /// </summary>
        [DispId(117447175)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        TitleBlockDefinition CopyTo(
            [In][MarshalAs(UnmanagedType.Interface)] _DrawingDocument TargetDocument,
            [In]
            bool ReplaceExisting = false
        );
    }
}
