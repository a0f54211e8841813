using Carbon.Attributes;
using Carbon.Core;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation.BehaviourTree
{
	/// <summary>
	/// The editor definition of an AI group's own behaviour tree, run with an <see cref="AIContext"/>
	/// of the group.
	/// </summary>
	[AttributeType]
	public sealed class AIGroupBehaviourTreeAttributes : BehaviourTreeAttributes<AIContext>
	{
		/// <summary>
		/// Only enabled trees are built when the simulation starts.
		/// </summary>
		[PropertyMetadata(true, "Behaviour Tree Enabled", "Behaviour Tree", "Whether the tree is built when the simulation starts.")]
		public bool BehaviourTreeEnabled { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; } = true;
	}

	/// <summary>
	/// The editor definition of a tree that other trees run as a part of theirs; always built.
	/// </summary>
	[AttributeType]
	public sealed class SubBehaviourTreeAttributes : BehaviourTreeAttributes<AIContext>
	{
	}

	/// <summary>
	/// The root node of an AI tree as data.
	/// </summary>
	[AttributeType]
	public sealed class AIRootNodeAttributes : RootNodeAttributes<AIContext>
	{
	}
}
