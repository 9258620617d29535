/*
 * Describes one COM style object. Its Name can be read or changed, and a caller can test UpToDate
 * and call UpdateFromGlobal when it is false to bring the style in line with the global styles.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Inventor
{
    /// <summary>
    /// A style object.
    /// </summary>
    [InterfaceType((short)2)]
    [Guid("A5AFB9DC-4066-4800-A459-E4A7E4E433B6")]
    [ComImport]
    public interface Style {
        /// <summary>
        /// Placeholder that keeps Name at its declared position. Removing it or the later gap
        /// shifts every member below it.
        /// </summary>
        void _VtblGap1_3();
        [DispId(117478401)]
        string Name
        {
            // The name comes back as a BSTR marshaled to a .NET string.
            [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
            [DispId(117478401)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
            [DispId(117478401)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// Placeholder between Name and UpdateFromGlobal, kept for the same member-order reason.
        /// </summary>
        void _VtblGap2_5();

        /// <summary>
        /// Updates the style to the current global styles.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(117478407)]
        void UpdateFromGlobal();

        /// <summary>
        /// Specifies whether a style is consistent with the current active
        /// styles.
        /// </summary>
        [DispId(117478408)]
        bool UpToDate
        {
            // Read-only, so a stale style is corrected by calling UpdateFromGlobal, not by setting
            // this flag.
            [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
            [DispId(117478408)]
            get;
        }
    }
}
