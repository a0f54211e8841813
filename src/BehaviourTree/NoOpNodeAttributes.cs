/*
 * Abstract attribute description for a no-op node. The editable Result property holds the node
 * result value, and the CreateSubTree override receives the result producer the node would report
 * to.
 */
using Carbon.Attributes;
using Carbon.Core;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation.BehaviourTree
{
	// Debugging/placeholding
	public abstract class NoOpNodeAttributes<TContext> : BehaviourTreeNodeAttributesBase<TContext>
		where TContext : ContextBase
	{
		/// <summary>
		/// Holds a BehaviourTreeNodeResult value, such as Failure.
		/// </summary>
		[PropertyMetadata(true, "Result", "Behaviour Tree", "The result value the NoOp node will return.")]
		public BehaviourTreeNodeResult Result
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public NoOpNodeAttributes()
		{ }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override BehaviourTreeNodeBase<TContext> CreateSubTree(INodeResultProducer<TContext> resultProducer)
		{
			return null;
		}
	}
}
