/*
 * Declares the COM dispatch interface for a sheet metal part definition, so a caller can check
 * HasFlatPattern and call Unfold when the part still needs unfolding.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Inventor
{
    /// <summary>
    /// A sheet metal-specific component definition object.
    /// </summary>
    [InterfaceType((short)2)]
    [Guid("0562B816-F05F-4293-AF39-D2F640E42740")]
    [ComImport]
    public interface SheetMetalComponentDefinition {
        /// <summary>
        /// Placeholder that keeps the interface's declared member order. It has no behaviour of its
        /// own and must stay ahead of HasFlatPattern.
        /// </summary>
        void _VtblGap1_80();

        /// <summary>
        /// Indicates whether a flat pattern has been defined for the
        /// component.
        /// </summary>
        [DispId(150995206)]
        bool HasFlatPattern
        {
            [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
            [DispId(150995206)]
            get;
        }

        void _VtblGap2_9();
        
        /// <summary>
        /// Unfolds the model.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(150995205)]
        void Unfold();
    }
}
