using Carbon.Attributes;
using Carbon.Core;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation.BehaviourTree
{
	/// <summary>
	/// The editor definition of a unit's or an AI group's behaviour tree, run with an
	/// <see cref="AIContext"/>.
	/// </summary>
	[AttributeType]
	public sealed class AIBehaviourTreeAttributes : BehaviourTreeAttributes<AIContext>
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public AIBehaviourTreeAttributes()
		{ }

		/// <summary>
		/// No tree.
		/// </summary>
		public static readonly AIBehaviourTreeAttributes None = null;

		/// <summary>
		/// Only enabled trees are built when the simulation starts.
		/// </summary>
		[PropertyMetadata(true, "Behaviour Tree Enabled", "Behaviour Tree", "Whether the tree is built when the simulation starts.")]
		public bool BehaviourTreeEnabled { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; } = true;

		/// <summary>
		/// Trees are built in ascending priority.
		/// </summary>
		[PropertyMetadata(true, "Priority", "Behaviour Tree", "The tree's priority among the unit trees; a higher one wins a choice between trees.")]
		public int Priority { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

		/// <summary>
		/// The key the tree provider keeps the built tree under.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static explicit operator uint(AIBehaviourTreeAttributes attributes)
		{
			return attributes == null ? 0u : attributes.ID.ToUInt32();
		}
	}
}
