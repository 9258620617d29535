/*
 * Describes an open part (.ipt) document as this module uses it. It covers the part's full file
 * name, its property sets and subtype, and the component definition whose RangeBox gives the
 * part's size box. The interface is dispatch-only, so each property get or set is a call by DispId
 * into the running CAD program, and a failure there is raised to the caller as an exception.
 * Property values are reached through PropertySets, and the size box through ComponentDefinition
 * followed by RangeBox, so both take two or more round trips. Sizes read that way are in
 * centimeters, as noted on the type.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Inventor
{
  /// <summary>Part member of the PartDocumentsCollection.</summary>
  /// <remarks>
  /// <para>The <b>PartDocument</b> object represents a file of type <b>.ipt</b>. Through the various properties and methods, all aspects of the part can be accessed and modified. The part must be visible (showing in the graphics window) to edit the model geometry.</para>
  /// 
  /// <para><b>Note:</b>&nbsp;&nbsp;All measurements in the API are specified in centimeters. User units must be converted for parameter input and output.</para>
  /// </remarks>
  [CompilerGenerated]
  [DefaultMember("Type")]
  [Guid("29F0D463-C114-11D2-B77F-0060B0F159EF")]
  [ComImport]
  [InterfaceType((short) 2)]
  public interface PartDocument : Document
  {
    /// <summary>
    /// Type sits at DispId 0 and is named as the default member, so a late-bound read of the
    /// document's default value returns this enum value rather than a name or path.
    /// </summary>
    [DispId(0)]
    new ObjectTypeEnum Type { [DispId(0), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; }

    /// <summary>
    /// Placeholder that reserves thirteen slots of the COM interface layout before FullFileName. It
    /// is not a member to call.
    /// </summary>
    [SpecialName]
    void _VtblGap1_13();

    /// <summary>Returns or sets the full file name for the document, including path information.</summary>
    /// <remarks>
    /// <para>The <b>FullFileName</b> property returns the full file name (including path) for the document. Using <b>FullFileName</b> to set a document's file name is functionally equivalent to calling <b>SaveAs</b>.<b>  </b>Using <b>FullFileName</b> to set a document's file name will fail if a file exists at the specified location.</para>
    /// </remarks>
    [DispId(50332162)]
    new string FullFileName {
      // The value arrives as a BStr converted to a managed string. It includes the folder path, so
      // code that needs only the file name or the extension must split it off.
      [DispId(50332162), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.BStr)] get;
      // The new name is passed in as a BStr and nothing is returned, so a rejected name is
      // reported only through the exception raised by the call.
      [DispId(50332162), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [param: In, MarshalAs(UnmanagedType.BStr)] set;
    }

    /// <summary>
    /// Placeholder that reserves thirty-five slots of the COM interface layout before PropertySets.
    /// It is not a member to call.
    /// </summary>
    [SpecialName]
    void _VtblGap2_35();

    /// <summary>Access to custom properties from drawings and other documents.</summary>
    /// <remarks>
    /// <para>This gives you access to the custom properties you can add to parts, drawings, and assembly files.</para>
    /// </remarks>
    [DispId(50332191)]
    new PropertySets PropertySets { [DispId(50332191), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.Interface)] get; }

    /// <summary>
    /// Placeholder that reserves five slots of the COM interface layout before SubType. It is not a
    /// member to call.
    /// </summary>
    [SpecialName]
    void _VtblGap3_5();

    /// <summary>Returns or sets the subtype (as a guid in string form) for a custom document object.</summary>
    /// <remarks>
    /// <para>The <b>SubType</b> property specifies the subtype of a custom document. These subtypes are identified in the Inventor registry for each custom document. By default, all custom documents use the type RX_SUBTYPE_GENERIC. There are custom document types defined by registry entries provided by Autodesk at installation. Autodesk also uses the return values to identify document types that are specific to certain add-in applications, such as those for Inventor® for Dynamic and Static Structural Simulations.</para>
    /// </remarks>
    [DispId(50332194)]
    string SubType {
      // The subtype comes back as a GUID written as text, not as a System.Guid, so code that tests
      // it must compare strings or parse it first.
      [DispId(50332194), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.BStr)] get;
      // Assigning passes the text in as a BStr, and the CAD program decides whether the value is
      // accepted.
      [DispId(50332194), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [param: In, MarshalAs(UnmanagedType.BStr)] set;
    }

    /// <summary>
    /// Placeholder that reserves sixty-three slots of the COM interface layout before
    /// ComponentDefinition. It is not a member to call.
    /// </summary>
    [SpecialName]
    void _VtblGap4_63();

    /// <summary>The PartComponentDefinition that the part is based on.</summary>
    /// <remarks>
    /// <para>The <b>ComponentDefinition</b> object provides all the information specific to the part file. The type of <b>ComponentDefinition </b>required depends on the document type to which it belongs.</para>
    /// </remarks>
    [DispId(83886338)]
    PartComponentDefinition ComponentDefinition { [DispId(83886338), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.Interface)] get; }

    ObjectVisibility ObjectVisibility { get; }
  }
}
