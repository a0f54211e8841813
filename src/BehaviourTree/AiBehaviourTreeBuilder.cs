using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;

namespace Carbon.Simulation.BehaviourTree
{
	/// <summary>
	/// Builds runtime trees from their editor definitions.
	/// </summary>
	public static class AiBehaviourTreeBuilder
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Builder<TContext> Init<TContext>() where TContext : ContextBase
		{
			return new Builder<TContext>();
		}

		public readonly struct Builder<TContext> where TContext : ContextBase
		{
			/// <summary>
			/// The tree of the definition: its root node and the subtree below it, built once; the
			/// nodes keep their state per context, so one tree serves every entity that runs it.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			public IBehaviourTree<TContext> DefineRootFromAttributes(ObjectBase attributes)
			{
				var treeAttributes = attributes as BehaviourTreeAttributes<TContext>;
				var tree = new BehaviourTree<TContext>(treeAttributes, null);
				tree.Root = treeAttributes?.Root?.Target?.CreateSubTree(tree.NodeResultProducer);
				return tree;
			}

			/// <summary>
			/// A tree that stands for the subtree of the given id that was not built: it has no root
			/// and runs nothing.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			public IBehaviourTree<TContext> ToSubtree(Suid id)
			{
				return new BehaviourTree<TContext>(null, null);
			}
		}
	}
}
