/*
 * A pooled external event that records an entity, its sight rect and a commander when the entity
 * is added as an observer. GetEvent reserves an instance from the event pool and fills all three
 * values; the overload taking an Observer copies its Entity and SightRect. Clone builds a second
 * pooled event with the same values, and OnEventReleased resets them before the base release.
 */
using System.Runtime.CompilerServices;
using Carbon;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    /// <summary>
    /// Simulation event that represents when a commander would watch a for an entity
    /// (to be able to perform certain actions on it).
    /// </summary>
    public sealed class ObserverAddedEvent : ExternalEvent<ObserverAddedEvent>
    {

        private Entity<Sim> mEntity;
        public Entity<Sim> Entity
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mEntity; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { mEntity = value; }
        }
        /// <summary>
        /// Holds the sight rect as it was when the event was built; later changes to the observer
        /// are not reflected here.
        /// </summary>
        private Rect mSightRect;
        public Rect SightRect
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mSightRect; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { mSightRect = value; }
        }
        private Entity<Sim> mCommander;
        public Entity<Sim> Commander
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mCommander; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { mCommander = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static ObserverAddedEvent()
        {
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ObserverAddedEvent Clone()
        {
            // Goes through GetEvent, so the copy is a separate pooled instance with its own
            // release.
            return GetEvent(Entity, SightRect, Commander);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ObserverAddedEvent GetEvent(Observer<Sim> observer, Entity<Sim> commander)
        {
            // Only the observer's Entity and SightRect are taken; the observer itself is not kept.
            return GetEvent(observer.Entity, observer.SightRect, commander);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ObserverAddedEvent GetEvent(Entity<Sim> entity, Rect sightRect, Entity<Sim> commander)
        {
            // Reserved from the shared pool, so the values set next replace whatever an earlier
            // use left behind.
            var observerEvent = Pool.Reserve();
            observerEvent.Entity = entity;
            observerEvent.SightRect = sightRect;
            observerEvent.Commander = commander;
            return observerEvent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            Entity = null;
            // Reset to the default value so a pooled instance holds no stale rect.
            SightRect = default(Rect);
            Commander = null;

            base.OnEventReleased();
        }
    }
}
