namespace Carbon.Simulation
{
    using System.Runtime.CompilerServices;
    using Carbon.Core.Entities;
    using Carbon.Core.Events;
    using Carbon.Core.Events.Systems;

    public sealed class ConstructionEnqueuedEvent : ExternalEvent<ConstructionEnqueuedEvent>
    {
        private Entity<Sim> mQueuedEntityToConstruct;

        /// <summary>
        /// The entity that was queued to be constructed
        /// </summary>
        public Entity<Sim> QueuedEntityToConstruct { [MethodImpl(MethodImplOptions.NoInlining)] get { return mQueuedEntityToConstruct; } [MethodImpl(MethodImplOptions.NoInlining)] private set { mQueuedEntityToConstruct = value; } }

        /// <summary>
        /// Creates a copy of this event.
        /// </summary>
        /// <returns>The copy.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ConstructionEnqueuedEvent Clone()
        {
            // The clone copies only the entity and skips CopyRoomMapEvent, so the copy carries no
            // routing data.
            ConstructionEnqueuedEvent newConstructionEnqueuedEvent = ConstructionEnqueuedEvent.Pool.GetEvent();
            newConstructionEnqueuedEvent.mQueuedEntityToConstruct = mQueuedEntityToConstruct;
            return newConstructionEnqueuedEvent;
        }

        /// <summary>
        /// Event factory method.
        /// </summary>
        /// <param name="entity">The entity that was queued to be constructed.</param>
        /// <returns>The event.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ConstructionEnqueuedEvent GetEvent(Entity<Sim> entity)
        {
            ConstructionEnqueuedEvent newEvent = Pool.GetEvent();
            newEvent.mQueuedEntityToConstruct = entity;

            return newEvent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            // The reference is cleared so a pooled event does not keep the entity alive.
            mQueuedEntityToConstruct = null;
        }
    }
}
