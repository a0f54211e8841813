/*
 * Carries one deleted entity through a pooled external event. GetEvent and Clone each take an
 * instance from the type's shared pool and set the entity on it. OnEventReleased resets the entity
 * to default before the instance is reused.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Pooling;

namespace Carbon.Simulation
{
	public class EntityDeletedEvent<TEntity> : Carbon.Core.Events.ExternalEvent<EntityDeletedEvent<TEntity>> where TEntity : EntityType
	{
		public Entity<TEntity> DeletedEntity { get; private set; }

		public static EntityDeletedEvent<TEntity> GetEvent(Entity<TEntity> deletedEntity)
		{
			var evt = s_eventPool.GetPooledInstance();
			evt.DeletedEntity = deletedEntity;
			return evt;
		}

		public override EntityDeletedEvent<TEntity> Clone()
		{
			var evt = s_eventPool.GetPooledInstance();
			evt.DeletedEntity = this.DeletedEntity;
			return evt;
		}

		protected override void OnEventReleased()
		{
			base.OnEventReleased();
			this.DeletedEntity = default;
		}
	}
}
