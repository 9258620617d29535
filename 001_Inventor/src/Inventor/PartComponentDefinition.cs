/*
 * Gives access to a part's definition, reached from PartDocument.ComponentDefinition, mainly for
 * its model-space RangeBox, which sizes the part. The interface is dispatch-only, so every call is
 * routed by DispId through IDispatch into the running CAD program.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Inventor
{
  [CompilerGenerated]
  [Guid("DA33F1A3-7C3F-11D3-B794-0060B0F159EF")]
  [ComImport]
  [InterfaceType((short) 2)]
  public interface PartComponentDefinition : ComponentDefinition
  {
    [DispId(2130706435)]
    ObjectTypeEnum Type { [DispId(2130706435), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; }

    /// <summary>
    /// Placeholder that reserves eleven slots of the COM interface layout between Type and
    /// RangeBox. It is not a member to call.
    /// </summary>
    [SpecialName]
    void _VtblGap1_11();

    /// <summary>Range box of the part in the model coordinate space.</summary>
    /// <remarks>
    /// <para>Returns a box in the model coordinate space that encompasses the part.</para>
    /// </remarks>
    [DispId(67113285)]
    Box RangeBox { [DispId(67113285), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.Interface)] get; }

    OrientedBox OrientedMinimumRangeBox { get; }
  }
}
