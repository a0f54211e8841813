/*
 * Immutable record of one node for debug output: its text, its depth and its ID, each set once in
 * the constructor and readonly afterwards.
 */
using Carbon.Core;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation.BehaviourTree
{
	public struct NodeDebugData
	{
		public readonly string NodeString;
		public readonly int NodeDepth;
		public readonly ID<IBehaviourTreeNodeID> NodeID;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public NodeDebugData(string nodeString, int nodeDepth, ID<IBehaviourTreeNodeID> nodeID)
		{
			NodeString = nodeString;
			NodeDepth = nodeDepth;
			NodeID = nodeID;
		}
	}
}
