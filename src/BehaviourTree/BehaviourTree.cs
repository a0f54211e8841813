using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Logging;
using Carbon.Core.Scratchpads;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation.BehaviourTree
{
	/// <summary>
	/// Runtime tree built from attributes; per-agent state lives in the context passed to each
	/// call, not in the tree.
	/// </summary>
	public sealed class BehaviourTree<TContext> : IBehaviourTree<TContext>, IBehaviourTreeDebug
		where TContext : ContextBase
	{
		public BehaviourTreeNodeBase<TContext> Root;

		/// <summary>
		/// The context of the last tick, which Restart starts over.
		/// </summary>
		private TContext mLastContext;

		/// <summary>
		/// A tree of the attributes whose root node is given (none: the tree runs nothing).
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public BehaviourTree(BehaviourTreeAttributes<TContext> attributes, BehaviourTreeNodeBase<TContext> root)
		{
			Attributes = attributes;
			Root = root;
		}

		/// <summary>
		/// The tree starts over from its root for the context it last ran for: its nodes are
		/// deactivated and their runtimes let go.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Restart()
		{
			if (mLastContext == null)
			{
				return;
			}
			Root?.Deactivate(mLastContext);
			mLastContext.ClearRuntimes();
		}

		public BehaviourTreeAttributes<TContext> Attributes
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			private set;
		}

		/// <summary>
		/// When set, node results from ticking are reported to this producer for debugging.
		/// </summary>
		public INodeResultProducer<TContext> NodeResultProducer
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Deactivate(TContext context)
		{ }

		/// <summary>
		/// Runs one step for the given context and returns the root's result.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public BehaviourTreeNodeResult Tick(TContext context)
		{
			mLastContext = context;
			return Root == null ? BehaviourTreeNodeResult.Failure : Root.Tick(context);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void CollectDebugData(Collection<NodeDebugData> nodeDebugData)
		{ }
	}
}
