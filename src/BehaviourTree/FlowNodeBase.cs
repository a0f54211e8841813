using Carbon.Core;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation.BehaviourTree
{
	/// <summary>
	/// Base for nodes that only route control to children; they need no activation step.
	/// </summary>
	public abstract class FlowNodeBase<TContext> : BehaviourTreeNodeBase<TContext>
		where TContext : ContextBase
	{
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
