/*
 * Null-object consumer. ConsumeNodeResult and Flush both do nothing, so it can stand wherever a
 * consumer is required but the results should be dropped.
 */
using Carbon.Core;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation.BehaviourTree
{
	public class NullNodeResultConsumer<TContext> : INodeResultConsumer<TContext>
		where TContext : ContextBase
	{
		#region INodeResultConsumer interface

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ConsumeNodeResult(TContext context, BehaviourTree<TContext> behaviourTree, ID<IBehaviourTreeNodeID> nodeID, BehaviourTreeNodeResult nodeResult)
		{ }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Flush()
		{ }

		#endregion INodeResultConsumer interface
	}
}
