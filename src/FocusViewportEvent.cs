/*
 * Carries a control entity and a 2D focal point in simulation space, using the Q64 Vector2 type,
 * through a pooled external event. GetEvent and Clone take instances from the shared pool and set
 * both values. OnEventReleased resets them to default before reuse.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Pooling;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
	public class FocusViewportEvent<TEntity> : Carbon.Core.Events.ExternalEvent<FocusViewportEvent<TEntity>> where TEntity : EntityType
	{
		public Entity<TEntity> ControlEntity { get; private set; }

		public Vector2 SimFocalPoint { get; private set; }

		public static FocusViewportEvent<TEntity> GetEvent(Entity<TEntity> controlEntity, Vector2 simFocalPoint)
		{
			var evt = s_eventPool.GetPooledInstance();
			evt.ControlEntity = controlEntity;
			evt.SimFocalPoint = simFocalPoint;
			return evt;
		}

		public override FocusViewportEvent<TEntity> Clone()
		{
			var evt = s_eventPool.GetPooledInstance();
			evt.ControlEntity = this.ControlEntity;
			evt.SimFocalPoint = this.SimFocalPoint;
			return evt;
		}

		protected override void OnEventReleased()
		{
			base.OnEventReleased();
			this.ControlEntity = default;
			this.SimFocalPoint = default;
		}
	}
}
