/*
 * Pooled synchronous event implementing IComponentAttachedEvent that carries one entity; GetEvent
 * returns null when the pool yields nothing, and release sets the entity to null.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
	public sealed class ProjectileComponentAttachedEvent : SynchronousEvent<ProjectileComponentAttachedEvent>,
		IComponentAttachedEvent<Sim>
	{

		public Entity<Sim> AttachedToEntity { get; private set; }

		public static ProjectileComponentAttachedEvent GetEvent( Entity<Sim> attachedToEntity )
		{
			var ev = TakeFromPool();
			if( ev == null ) return null;

			ev.AttachedToEntity = attachedToEntity;

			return ev;
		}

		protected override void OnEventReleased()
		{
			AttachedToEntity = null;
		}

	}
}
