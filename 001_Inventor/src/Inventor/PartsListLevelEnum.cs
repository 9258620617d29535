using System;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Inventor
{
  /// <summary>Specifies the level of components listed in a parts list object.</summary>
  /// <remarks>
  /// <para>The enumerator <b>PartsListLevelEnum</b> specifies the level of components listed in a parts list object.</para>
  ///      </remarks>
  [GeneratedCode("tlbimp", "17.8.37221.0")]
  [CompilerGenerated]
  [Guid("AC28C669-4A1F-46E9-88C9-99E2ED080D9B")]
  public enum PartsListLevelEnum
  {
    /// <summary>Reports on the first level components of the assembly document, including any subassemblies.</summary>
    kStructured = 46593, // 0x0000B601
    /// <summary>see kStructured</summary>
    kFirstLevelComponents = 46593, // 0x0000B601
    /// <summary>Reports only those components that are parts (<b>.ipt</b> files), including subassembly parts contained in subordinate assemblies. This is the default value.</summary>
    kPartsOnly = 46594, // 0x0000B602
    /// <summary>Reports on all levels of components in the assembly, including subassemblies.</summary>
    kStructuredAllLevels = 46595, // 0x0000B603
  }
}
