using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Events;
using System;

namespace Carbon.Simulation
{
	/// <summary>
	/// Pooled request that an entity be put at a new position at once (TeleportEntityToTargetAction
	/// posts it; the movement delta processor carries it out through the entity's
	/// TeleportDestination). Instances come from Reserve through GetEvent.
	/// </summary>
	public class TeleportEntityRequestEvent : ExternalEvent<TeleportEntityRequestEvent>
	{
		public Entity<Sim> TeleportedEntity { get; private set; }
		public Vector2 NewPosition { get; private set; }

		static TeleportEntityRequestEvent()
		{
			AsynchronousEvent<TeleportEntityRequestEvent>.InitializePool( 200 );
		}

		[Obsolete( "Parameterless constructor required for pooling; not intended for use from code." )]
		public TeleportEntityRequestEvent() {}

		public static TeleportEntityRequestEvent GetEvent( Entity<Sim> teleportedEntity, Vector2 newPosition )
		{
			TeleportEntityRequestEvent newEvent = Reserve();
			newEvent.TeleportedEntity = teleportedEntity;
			newEvent.NewPosition = newPosition;
			return newEvent;
		}

		public override TeleportEntityRequestEvent Clone()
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
