/*
 * Carries an entity that is about to initialize, together with its blueprint and its parent,
 * through a pooled external event. GetEvent fills a pooled instance from its arguments, and Clone
 * fills one from this instance, each setting all three properties. OnEventReleased clears them so
 * a reused instance keeps no stale values.
 */
using Carbon.Core.Entities;
using Carbon.Core.Pooling;

namespace Carbon.Simulation
{
	/// <summary>
	/// Event sent out when an Entity is about to start initializing
	/// </summary>
	public class EntityStartInitializationEvent<TEntity> : Carbon.Core.Events.ExternalEvent<EntityStartInitializationEvent<TEntity>> where TEntity : EntityType
	{
		/// <summary>
		/// The new Entity in the simulation.
		/// </summary>
		public Entity<TEntity> UpdatedEntity { get; private set; }

		public EntityBlueprint Blueprint { get; private set; }

		public Entity<TEntity> Parent { get; private set; }

		public static EntityStartInitializationEvent<TEntity> GetEvent(Entity<TEntity> updatedEntity, EntityBlueprint entityBlueprint, Entity<TEntity> parent)
		{
			var evt = s_eventPool.GetPooledInstance();
			evt.UpdatedEntity = updatedEntity;
			evt.Blueprint = entityBlueprint;
			evt.Parent = parent;
			return evt;
		}

		public override EntityStartInitializationEvent<TEntity> Clone()
		{
			var evt = s_eventPool.GetPooledInstance();
			evt.UpdatedEntity = this.UpdatedEntity;
			evt.Blueprint = this.Blueprint;
			evt.Parent = this.Parent;
			return evt;
		}

		protected override void OnEventReleased()
		{
			base.OnEventReleased();
			this.UpdatedEntity = default;
			// Clearing the blueprint reference keeps an idle pooled instance from holding on to
			// the blueprint it last carried.
			this.Blueprint = null;
			this.Parent = default;
		}
	}
}
