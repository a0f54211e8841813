/*
 * Defines two pooled external events that each carry one payload entity and differ only in type,
 * so handlers can tell them apart. GetEvent reserves an instance and stores the entity, and Clone
 * reserves a second event for the same entity. Release resets the field to Entity<Sim>.None, so a
 * recycled instance never names an earlier payload.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
	public class PayloadDestroyedEvent : ExternalEvent<PayloadDestroyedEvent>
	{
		/// <summary>
		/// The setter is private, so GetEvent is the only place in this code that sets the payload.
		/// </summary>
		public Entity<Sim> Payload { [MethodImpl(MethodImplOptions.NoInlining)] get { return mPayload; } [MethodImpl(MethodImplOptions.NoInlining)] private set { mPayload = value; } }

        private Entity<Sim> mPayload;

		[MethodImpl(MethodImplOptions.NoInlining)]
		static PayloadDestroyedEvent()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override PayloadDestroyedEvent Clone()
        {
            // Clone reserves a separate pooled event instead of returning this one, so the copy
            // can be released on its own.
            return GetEvent(mPayload);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static PayloadDestroyedEvent GetEvent(Entity<Sim> payload)
        {
            PayloadDestroyedEvent ev = Reserve();
            ev.Payload = payload;
            return ev;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            // Resetting on release keeps a pooled instance from pointing at an entity from its
            // last use.
            mPayload = Entity<Sim>.None;
        }
	}
	
	public class PayloadDestinationReachedEvent : ExternalEvent<PayloadDestinationReachedEvent>
	{
		public Entity<Sim> Payload { [MethodImpl(MethodImplOptions.NoInlining)] get { return mPayload; } [MethodImpl(MethodImplOptions.NoInlining)] private set { mPayload = value; } }

        private Entity<Sim> mPayload;

		[MethodImpl(MethodImplOptions.NoInlining)]
		static PayloadDestinationReachedEvent()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override PayloadDestinationReachedEvent Clone()
        {
            // Like the other event's Clone, this gives the copy its own pooled instance that holds
            // the same entity.
            return GetEvent(mPayload);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static PayloadDestinationReachedEvent GetEvent(Entity<Sim> payload)
        {
            PayloadDestinationReachedEvent ev = Reserve();
            ev.Payload = payload;
            return ev;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            // The payload is cleared here just as for the destroyed-payload event.
            mPayload = Entity<Sim>.None;
        }
	}
}
