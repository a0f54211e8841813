/*
 * Pooled event naming the entity that dealt damage and the one that received it for a first
 * engagement. GetEvent fills a reserved instance, Clone rebuilds one from the same pair, and
 * release sets both back to None.
 */
using System;
using Carbon.Core.Events;
using Carbon.Core.Entities;
using Carbon.Core;

namespace Carbon.Simulation
{
	public sealed class VitalFirstEngagementEvent : ExternalEvent<VitalFirstEngagementEvent>
	{
		public Entity<Sim> DamageDealer      { get; private set; }
		public Entity<Sim> DamageReceiver    { get; private set; }

		static VitalFirstEngagementEvent()
		{
			// Sets up the shared pool once, with a count of 100, before the type is first used.
			AsynchronousEvent<VitalFirstEngagementEvent>.InitializePool( 100 );
		}

		public override VitalFirstEngagementEvent Clone()
		{
			return GetEvent( DamageDealer, DamageReceiver );
		}

		/// <summary>
		/// The two entities are stored as given; nothing checks that they differ or that either is
		/// not None.
		/// </summary>
		public static VitalFirstEngagementEvent GetEvent( 
			Entity<Sim> damageDealer,
			Entity<Sim> damageReceiver
		) {
			VitalFirstEngagementEvent newEvent = Reserve();

			newEvent.DamageDealer = damageDealer;
			newEvent.DamageReceiver = damageReceiver;
			
			return newEvent;
		}

		[Obsolete( "Parameterless constructor required for pooling; not intended for use from code." )]
		public VitalFirstEngagementEvent() {}

		protected override void OnEventReleased()
		{
			DamageDealer = Entity<Sim>.None;
			DamageReceiver = Entity<Sim>.None;
		}
	}
}
