/*
 * The removal counterpart of ObserverAddedEvent: a pooled external event carrying the entity that
 * stops observing, its sight rect and the commander. Callers fill it only through GetEvent, since
 * the setters are private; one overload reads Entity and SightRect from an Observer, and the other
 * takes them directly. Clone reserves a fresh instance with the same three values, and
 * OnEventReleased clears them before calling the base release.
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
    //--------------------------------------------------------------------------
    //-- ObserverRemovedEvent                                                 --
    //--------------------------------------------------------------------------
    /// <summary>
    /// Simulation event that represents when a commander would stop watching a for an entity
    /// (to be able to perform certain actions on it).
    /// </summary>
    public sealed class ObserverRemovedEvent : ExternalEvent<ObserverRemovedEvent>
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
        /// Holds the sight rect passed to GetEvent, not one read again when the event is handled.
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
        static ObserverRemovedEvent()
        {
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ObserverRemovedEvent Clone()
        {
            // The clone is reserved from the same pool and must be released separately.
            return GetEvent(Entity, SightRect, Commander);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ObserverRemovedEvent GetEvent(Observer<Sim> observer, Entity<Sim> commander)
        {
            // The Observer is read only for its Entity and SightRect, and the commander is passed
            // through unchanged.
            return GetEvent(observer.Entity, observer.SightRect, commander);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ObserverRemovedEvent GetEvent(Entity<Sim> entity, Rect sightRect, Entity<Sim> commander)
        {
            // A reused instance gets all three fields overwritten below, so nothing from its
            // previous use remains.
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
            SightRect = default(Rect);
            // The entity and commander references are cleared, so a pooled instance keeps neither
            // entity in use.
            Commander = null;

            // Called last, after this event's own fields are reset.
            base.OnEventReleased();
        }
    }
}
