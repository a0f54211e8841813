/*
 * Pooled event carrying the list of capture state transitions gathered during one processor tick.
 * GetEvent stores the given list itself rather than a copy. Release clears that list and drops the
 * reference, which is how the processor's own transition list is emptied after posting.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Diagnostics;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Pooling;

namespace Carbon.Simulation
{
	public sealed class GroupCapturableStateTransitionEvent : ExternalEvent< GroupCapturableStateTransitionEvent >
	{
		public Collection< CapturableStateTransition > CapturableStateTransitions;

		static GroupCapturableStateTransitionEvent()
		{
			InitializeEventPool( 10 );
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void OnEventReleased()
		{
			// Clearing also affects the list's owner, since the event does not copy the list.
			CapturableStateTransitions.Clear();
			CapturableStateTransitions = null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override GroupCapturableStateTransitionEvent Clone()
		{
			// The clone holds its own copy of the transitions, so releasing one event leaves the
			// other's list intact.
			return GetEvent( new Collection< CapturableStateTransition >( CapturableStateTransitions ) );
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static GroupCapturableStateTransitionEvent GetEvent( Collection< CapturableStateTransition > capturableStateTransitions )
		{
			Log.Assert( capturableStateTransitions != null );

			return Pool.Extract( event__ => event__.CapturableStateTransitions = capturableStateTransitions );
		}

		/// <summary>
		/// One entry per transition: which capturable changed, and its CaptureState codes before
		/// and after.
		/// </summary>
		public struct CapturableStateTransition
		{
			public Entity< Sim > Entity;
			public int FromStateIndex;
			public int ToStateIndex;

			[MethodImpl(MethodImplOptions.NoInlining)]
			public CapturableStateTransition( Entity<Sim> entity, int fromStateIndex, int toStateIndex )
			{
				Entity = entity;
				FromStateIndex = fromStateIndex;
				ToStateIndex = toStateIndex;
			}
		}
	}
}
