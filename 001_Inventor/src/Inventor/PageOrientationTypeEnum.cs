using System;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Inventor
{
  /// <summary>Specifies the page orientation.</summary>
  /// <remarks>
  /// <para>The <b>PageOrientationTypeEnum</b> enumerator specifies the page orientation.</para>
  ///      </remarks>
  [GeneratedCode("tlbimp", "17.8.37221.0")]
  [CompilerGenerated]
  [Guid("D88801EB-263B-11D4-B7A8-0060B0F159EF")]
  public enum PageOrientationTypeEnum
  {
    /// <summary>Uses the orientation previously specified.</summary>
    kDefaultPageOrientation = 10241, // 0x00002801
    /// <summary>Uses landscape orientation.</summary>
    kLandscapePageOrientation = 10242, // 0x00002802
    /// <summary>Uses portrait orientation.</summary>
    kPortraitPageOrientation = 10243, // 0x00002803
  }
}
