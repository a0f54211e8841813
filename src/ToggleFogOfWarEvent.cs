/*
 * Pooled event that carries a visibility flag and a commander entity, for switching fog of war.
 * GetEvent fills a reserved instance, Clone rebuilds one from the same two values, and release
 * resets both.
 */
using System;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
	public sealed class ToggleFogOfWarEvent : ExternalEvent<ToggleFogOfWarEvent>
	{
		public bool     IsVisible        { get; private set; }
		public Entity<Sim>  Commander        { get; private set; }

		static ToggleFogOfWarEvent()
		{
			// Sets up the shared pool once, with a count of 10, before the type is first used.
			AsynchronousEvent<ToggleFogOfWarEvent>.InitializePool( 10 );
		}

		[Obsolete( "Parameterless constructor required for pooling; not intended for use from code." )]
		public ToggleFogOfWarEvent() {}

		public override ToggleFogOfWarEvent Clone()
		{
			return GetEvent( IsVisible, Commander );
		}

		public static ToggleFogOfWarEvent GetEvent( bool isVisible, Entity<Sim> Commander )
		{
			ToggleFogOfWarEvent newEvent = Reserve();

			newEvent.IsVisible			= isVisible;
			newEvent.Commander			= Commander;

			return newEvent;
		}

		/// <summary>
		/// After release the flag is back to false and the commander to None, so a reused event
		/// starts from that state.
		/// </summary>
		protected override void OnEventReleased()
		{
			Commander = Entity<Sim>.None;
			IsVisible = false;
		}
	}
}
