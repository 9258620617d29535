using System.Runtime.InteropServices;

namespace Inventor
{
    /// <summary>
    /// Specifies direction in which a balloon or part list is numbered in
    /// respect to the number entered.
    /// </summary>
    [Guid("FD78FB89-E2EC-4ECE-AD75-97040FA4301B")]
    [TypeIdentifier("D98A091D-3A0F-4C3E-B36E-61F62068D488", "Inventor.TableDirectionEnum")]
    public enum TableDirectionEnum {
        /// <summary>
        /// Balloons or parts are numbered going down.
        /// </summary>
        kTopDownDirection = 46081,

        /// <summary>
        /// Balloons or parts are numbered going up
        /// </summary>
        kBottomUpDirection = 46082,
    }
}
