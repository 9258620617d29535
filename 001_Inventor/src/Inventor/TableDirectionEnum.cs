using System.Runtime.InteropServices;

namespace Inventor
{
    /// <summary>
    /// Specifies direction in which a balloon or part list is numbered in
    /// respect to the number entered.
    /// </summary>
    [Guid("FD78FB89-E2EC-4ECE-AD75-97040FA4301B")]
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
