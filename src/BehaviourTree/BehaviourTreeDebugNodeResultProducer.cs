/*
 * Implements the node result producer interface for a context type. Nodes report a result for a
 * node ID through ProduceNodeResult, and consumers are added and removed with RegisterConsumer and
 * UnregisterConsumer. It holds a readonly reference to one behaviour tree and a readonly
 * collection of consumers.
 */
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Logging;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation.BehaviourTree
{
	public class BehaviourTreeDebugNodeResultProducer<TContext> : INodeResultProducer<TContext>
		where TContext : ContextBase
	{
		private const int kExpectedNumberOfConsumers = 1;

		private readonly BehaviourTree<TContext> mBehaviourTree;
		/// <summary>
		/// Readonly, so registering and unregistering can change only the contents, never the
		/// collection object.
		/// </summary>
		private readonly Collection<INodeResultConsumer<TContext>> mConsumers;

		#region INodeResultProducer interface

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ProduceNodeResult(TContext context, ID<IBehaviourTreeNodeID> nodeID, BehaviourTreeNodeResult result)
		{ }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void RegisterConsumer(INodeResultConsumer<TContext> consumer)
		{ }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void UnregisterConsumer(INodeResultConsumer<TContext> consumer)
		{ }

		#endregion INodeResultProducer interface
	}
}
