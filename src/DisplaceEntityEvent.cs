/*
 * Carries a request to move one simulation entity along a displacement vector at a given speed,
 * together with the trigger collection for that displacement. Instances come from the event pool:
 * GetEvent fills every field of an acquired instance, and OnEventReleased clears them when the
 * instance goes back.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	public class DisplaceEntityEvent : SynchronousEvent<DisplaceEntityEvent>
	{
		private Entity<Sim> mDisplacedEntity;
		private Real mDisplacementSpeed;
		private Vector2 mDisplacementVector;
		private EventTriggerCollection<Data.DisplacementTriggerEventID, Data.DisplacementSimEventTrigger> mEventTriggers;

		public Entity<Sim> DisplacedEntity
		{
			get { return mDisplacedEntity; }
			set { mDisplacedEntity = value; }
		}

		public Real DisplacementSpeed
		{
			get { return mDisplacementSpeed; }
			set { mDisplacementSpeed = value; }
		}

		public Vector2 DisplacementVector
		{
			get { return mDisplacementVector; }
			set { mDisplacementVector = value; }
		}

		public EventTriggerCollection<DisplacementTriggerEventID, DisplacementSimEventTrigger> EventTriggers
		{
			get { return mEventTriggers; }
			set { mEventTriggers = value; }
		}

		public static DisplaceEntityEvent GetEvent(Entity<Sim> entity, Real speed, Vector2 displacement, EventTriggerCollection<DisplacementTriggerEventID, DisplacementSimEventTrigger> eventTriggers)
		{
			// Pooled instances are reused, so all four fields are set here rather than relying on
			// whatever an earlier use left.
			DisplaceEntityEvent ev = Pool.Acquire();
			ev.DisplacedEntity = entity;
			ev.DisplacementSpeed = speed;
			ev.DisplacementVector = displacement;
			ev.EventTriggers = eventTriggers;
			return ev;
		}

		protected override void OnEventReleased()
		{
			// Resetting to the null entity, zeros and null stops a returned instance from keeping
			// the last entity or trigger collection reachable.
			mDisplacedEntity = Entity.Null<Sim>();
			mDisplacementSpeed = Real.Zero;
			mDisplacementVector = Vector2.Zero;
			mEventTriggers = null;
		}
	}
}
