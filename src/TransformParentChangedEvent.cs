/*
 * Carries a transform entity, its new parent and a flag for keeping its world position, in a
 * pooled external event. GetEvent and Clone each set all three values on an instance from the
 * shared pool. OnEventReleased resets them to default, so the flag returns to false between uses.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Pooling;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
	public class TransformParentChangedEvent<TEntity> : Carbon.Core.Events.ExternalEvent<TransformParentChangedEvent<TEntity>> where TEntity : EntityType
	{
		public Entity<TEntity> TransformEntity { get; private set; }
		public Entity<TEntity> TransformParent { get; private set; }
		/// <summary>
		/// The event only carries this flag; applying it is left to the code that handles the
		/// event.
		/// </summary>
		public bool PreserveWorldPosition { get; private set; }

		public static TransformParentChangedEvent<TEntity> GetEvent(Entity<TEntity> transformEntity, Entity<TEntity> transformParent, bool preserveWorldPosition)
		{
			var evt = s_eventPool.GetPooledInstance();
			evt.TransformEntity = transformEntity;
			evt.TransformParent = transformParent;
			evt.PreserveWorldPosition = preserveWorldPosition;
			return evt;
		}

		public override TransformParentChangedEvent<TEntity> Clone()
		{
			var evt = s_eventPool.GetPooledInstance();
			evt.TransformEntity = this.TransformEntity;
			evt.TransformParent = this.TransformParent;
			evt.PreserveWorldPosition = this.PreserveWorldPosition;
			return evt;
		}

		protected override void OnEventReleased()
		{
			base.OnEventReleased();
			this.TransformEntity = default;
			this.TransformParent = default;
			this.PreserveWorldPosition = default;
		}
	}
}
