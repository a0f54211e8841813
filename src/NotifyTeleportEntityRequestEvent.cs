/*
 * Pooled event naming an entity to teleport and its new 2D position. GetEvent fills a reserved
 * instance, Clone rebuilds one from the same two values, and release resets both to None and zero.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Events;
using System;

namespace Carbon.Simulation
{
	public class NotifyTeleportEntityRequestEvent : ExternalEvent<NotifyTeleportEntityRequestEvent>
	{
		public Entity<Sim> TeleportedEntity { get; private set; }
		public Vector2 NewPosition { get; private set; }

		static NotifyTeleportEntityRequestEvent()
		{
			// Sets up the shared pool once, with a count of 200, before the type is first used.
			AsynchronousEvent<NotifyTeleportEntityRequestEvent>.InitializePool( 200 );
		}

		[Obsolete( "Parameterless constructor required for pooling; not intended for use from code." )]
		public NotifyTeleportEntityRequestEvent() {}
		
		/// <summary>
		/// Both values are plain copies, so this event shares no mutable state with its caller.
		/// </summary>
		public static NotifyTeleportEntityRequestEvent GetEvent( Entity<Sim> teleportedEntity, Vector2 newPosition )
		{
			NotifyTeleportEntityRequestEvent newEvent = Reserve();
			newEvent.TeleportedEntity = teleportedEntity;
			newEvent.NewPosition = newPosition;
			return newEvent;
		}

		public override NotifyTeleportEntityRequestEvent Clone()
		{
			return GetEvent( TeleportedEntity, NewPosition );
		}

		protected override void OnEventReleased()
		{
			TeleportedEntity = Entity<Sim>.None;
			NewPosition = Vector2.Zero;
		}
	}
}
