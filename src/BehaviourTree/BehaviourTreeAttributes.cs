/*
 * Abstract blueprint element that describes a behaviour tree by a reference to the attributes of
 * its root node. CreateTree returns an IBehaviourTree for the context type.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Simulation.Data;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation.BehaviourTree
{
	public abstract class BehaviourTreeAttributes<TContext> : EntityBlueprintElement
		where TContext : ContextBase
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public BehaviourTreeAttributes()
		{ }

		/// <summary>
		/// RequiredReference makes the root mandatory for the blueprint. PropertyMetadata carries
		/// the name, group and description strings for the property.
		/// </summary>
		[RequiredReference]
		[PropertyMetadata(true, "Root", "Node", "The root node, the start of everything behaviour related.")]
		public Reference<RootNodeAttributes<TContext>> Root
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public IBehaviourTree<TContext> CreateTree()
		{
			return null;
		}
	}
}
