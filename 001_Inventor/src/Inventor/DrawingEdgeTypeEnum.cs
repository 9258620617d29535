/*
 * Lists the edge kinds a drawing curve can report, with integer values shared with the COM side.
 */
using Inventor;
using System;
using System.Runtime.InteropServices;

namespace Inventor
{
	[Guid("418EC924-7798-484C-A479-7FB136DF88F1")]
	public enum DrawingEdgeTypeEnum
	{
		kThreadEdge = 82689,
		/// <summary>
		/// Each member takes the previous value plus one, so kBendUpEdge is 82690 and
		/// kContourRollEdge is 82697; inserting a member would shift every value after it.
		/// </summary>
		kBendUpEdge,
		kBendDownEdge,
		kBendExtentEdge,
		kPunchDownEdge,
		kTangentEdge,
		kUnknownEdge,
		kPunchUpEdge,
		kContourRollEdge
	}
}
