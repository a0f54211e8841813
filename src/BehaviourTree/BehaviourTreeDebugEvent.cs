/*
 * External event that carries a collection of behaviour tree debug results. The static GetEvent
 * takes that collection, Clone returns an event of the same type, and OnEventReleased overrides
 * the base hook for when an event is released.
 */
using Carbon.Core.Collections;
using Carbon.Core.Events;
using Carbon.Core.Logging;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation.BehaviourTree
{
	public sealed class BehaviourTreeDebugEvent : ExternalEvent<BehaviourTreeDebugEvent>
	{
		private const int kExpectedNumberOfBehaviourTreeType = 2;

		/// <summary>
		/// The private setter means the collection can be assigned only from inside this class.
		/// </summary>
		public Collection<BehaviourTreeDebugResult> DebugContexts
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			private set;
		}

		/// <summary>
		/// A static constructor runs once, before the type is first used.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		static BehaviourTreeDebugEvent()
		{ }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override BehaviourTreeDebugEvent Clone()
		{
			return null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static BehaviourTreeDebugEvent GetEvent(Collection<BehaviourTreeDebugResult> debugContexts)
		{
			return null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void OnEventReleased()
		{ }
	}
}
