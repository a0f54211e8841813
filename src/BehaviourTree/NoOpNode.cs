/*
 * Action node whose OnTick performs no work. Its CanActivate override answers false.
 */
using System.Runtime.CompilerServices;

namespace Carbon.Simulation.BehaviourTree
{
	// Completely does nothing.
	public sealed class NoOpNode<TContext> : ActionNodeBase<TContext>
		where TContext : ContextBase
	{
		private NoOpNodeAttributes<TContext> mAttributes;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public NoOpNode(NoOpNodeAttributes<TContext> attributes)
		{ }

		/// <summary>
		/// Answers false whatever context is passed.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override bool CanActivate(TContext context)
		{
			return false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void OnTick(TContext context)
		{ }
	}
}
