/*
 * Lists the possible outcomes of a solver problem: a unique solution, many distinct solutions,
 * infinitely many solutions or none, with zero kept for an unknown outcome.
 */
using System.Runtime.InteropServices;

namespace Inventor
{
    /// <summary>
    /// Specifies the nature of the solution number for a solver problem.
    /// </summary>
    [Guid("5DF86046-6B16-11D3-B794-0060B0F159EF")]
    public enum SolutionNatureEnum {
        kUnknownSolutionNature = 0,
        kUniqueSolution = 1,
        kDistinctlyManySolutions = 2,
        kInfinitelyManySolutions = 3,
        kNoSolution = 4,
    }
}
