using Carbon.Core;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation.BehaviourTree
{
	/// <summary>
	/// Base for nodes that only route control to children; they need no activation step.
	/// </summary>
	public abstract class FlowNodeBase<TContext> : BehaviourTreeNodeBase<TContext>, INodeResultProducer<TContext>
		where TContext : ContextBase
	{
		/// <summary>
		/// Children get the flow node as their producer; their results and consumers pass on to
		/// the producer the flow node itself was given.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void RegisterConsumer(INodeResultConsumer<TContext> consumer)
		{
			ResultProducer?.RegisterConsumer(consumer);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void UnregisterConsumer(INodeResultConsumer<TContext> consumer)
		{
			ResultProducer?.UnregisterConsumer(consumer);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ProduceNodeResult(TContext context, ID<IBehaviourTreeNodeID> nodeID, BehaviourTreeNodeResult result)
		{
			ResultProducer?.ProduceNodeResult(context, nodeID, result);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override bool NeedActivation()
		{
			return false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override bool CanActivate(TContext context)
		{
			return false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected FlowNodeBase()
		{ }
	}
}
