/*
 * Carries the data needed to create a view for a capturable entity: the entity, a capture time and
 * an attributes object, in a pooled external event. GetEvent fills a pooled instance from its
 * arguments, and Clone builds a second pooled instance carrying the same three values.
 * OnEventReleased clears all three values, so a reused instance starts empty.
 */
namespace Carbon.Simulation
{
    using System.Runtime.CompilerServices;
    using Carbon.Attributes;
    using Carbon.Core.Entities;
    using Carbon.Core.Events;
    using Carbon.Core.Events.Systems;

    /// <summary>
    /// Event for capturables when a views needs to be created of them
    /// </summary>
    public sealed class AddCapturableViewEvent : ExternalEvent<AddCapturableViewEvent>
    {
        private Entity<Sim> mCapturableEntity;
        private float mCaptureTime;
        private ObjectBase mCapturableViewAttributes;

        public Entity<Sim> CapturableEntity { [MethodImpl(MethodImplOptions.NoInlining)] get { return mCapturableEntity; } [MethodImpl(MethodImplOptions.NoInlining)] private set { mCapturableEntity = value; } }
        public float CaptureTime { [MethodImpl(MethodImplOptions.NoInlining)] get { return mCaptureTime; } [MethodImpl(MethodImplOptions.NoInlining)] private set { mCaptureTime = value; } }
        public ObjectBase CapturableViewAttributes { [MethodImpl(MethodImplOptions.NoInlining)] get { return mCapturableViewAttributes; } [MethodImpl(MethodImplOptions.NoInlining)] private set { mCapturableViewAttributes = value; } }

        /// <summary>
        /// Creates a copy of this event.
        /// </summary>
        /// <returns>The copy.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override AddCapturableViewEvent Clone()
        {
            AddCapturableViewEvent newEvent = AddCapturableViewEvent.Pool.GetEvent();
            // Runs before the three values are copied, so the clone also takes whatever
            // CopyRoomMapEvent copies from this event. The clone then shares the same entity and
            // attributes objects as this event.
            newEvent.CopyRoomMapEvent(this);
            newEvent.CapturableEntity = CapturableEntity;
            newEvent.CaptureTime = CaptureTime;
            newEvent.CapturableViewAttributes = CapturableViewAttributes;
            return newEvent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static AddCapturableViewEvent GetEvent(Entity<Sim> capturableEntity, float captureTime, ObjectBase capturableViewAttributes)
        {
            // All three fields are set here, so no value from an earlier use of the instance
            // carries over.
            AddCapturableViewEvent ev = Pool.GetEvent();
            ev.CapturableEntity = capturableEntity;
            ev.CaptureTime = captureTime;
            ev.CapturableViewAttributes = capturableViewAttributes;
            return ev;
        }

        /// <summary>
        /// Dropping both references on release stops a pooled instance from holding the entity and
        /// attributes. CaptureTime goes back to 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            CapturableEntity = null;
            CaptureTime = 0;
            CapturableViewAttributes = null;
        }
    }
}
