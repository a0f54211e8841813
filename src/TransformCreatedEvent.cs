/*
 * Carries a newly created transform entity with its starting 3D position and 2D orientation in a
 * pooled external event. GetEvent fills a pooled instance from its arguments, and Clone copies
 * this instance's three values. OnEventReleased resets all three values.
 */
using Carbon.Core.Entities;
using Carbon.Core.Pooling;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
	public class TransformCreatedEvent : Carbon.Core.Events.ExternalEvent<TransformCreatedEvent>
	{
		public Entity<Sim> TransformEntity { get; private set; }
		public Vector3 CreatedAtPosition { get; private set; }
		public Orientation2 CreatedWithOrientation { get; private set; }

		public static TransformCreatedEvent GetEvent(Entity<Sim> transformEntity, Vector3 position, Orientation2 orientation)
		{
			var evt = s_eventPool.GetPooledInstance();
			evt.TransformEntity = transformEntity;
			evt.CreatedAtPosition = position;
			evt.CreatedWithOrientation = orientation;
			return evt;
		}

		public override TransformCreatedEvent Clone()
		{
			var evt = s_eventPool.GetPooledInstance();
			evt.TransformEntity = this.TransformEntity;
			evt.CreatedAtPosition = this.CreatedAtPosition;
			evt.CreatedWithOrientation = this.CreatedWithOrientation;
			return evt;
		}

		protected override void OnEventReleased()
		{
			base.OnEventReleased();
			// Every property set in GetEvent is reset here too; otherwise a reused pooled instance
			// would still report the previous entity and placement.
			this.TransformEntity = default;
			this.CreatedAtPosition = default;
			this.CreatedWithOrientation = default;
		}
	}
}
