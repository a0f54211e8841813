using Carbon.Attributes;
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
	}
}
