using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pooling;
using Carbon.Core.Serialization;

namespace Carbon.Simulation
{
    /// <summary>
    /// Pooled external event announcing that an entity's facing changed; the clone is a separate
    /// pooled instance.
    /// </summary>
    public sealed class OrientationChangedEvent : ExternalEvent<OrientationChangedEvent>
    {
        public override OrientationChangedEvent Clone()
        {
            // The clone takes its own pooled instance and a cloned entity, so releasing either
            // event leaves the other intact.
            OrientationChangedEvent result = GetPooledInstance();
            result.Entity = Entity.Clone();
            result.NewOrientation = NewOrientation;
            return result;
        }

        protected sealed override void OnEventReleased()
        {
            // Only the entity is reset on release; the orientation stays in the pooled instance
            // until the next GetEvent or Clone overwrites it.
            Entity = default;
            base.OnEventReleased();
        }

        // ======
        // Fields
        // ======

        private Entity<Sim> entity;
        private Orientation2 newOrientation;

        /// <summary>
        /// Entity whose orientation changed.
        /// </summary>
        public Entity<Sim> Entity
        {
            get { return entity; }
            private set { entity = value; }
        }

        /// <summary>
        /// The new orientation of the entity.
        /// </summary>
        public Orientation2 NewOrientation
        {
            get { return newOrientation; }
            private set { newOrientation = value; }
        }

        // ====================
        // Methods: Constructor
        // ====================

        /// <summary>
        /// Get a pooled event indicating that an entity's orientation has changed.
        /// </summary>
        /// <param name="entity">Entity whose orientation changed.</param>
        /// <param name="newOrientation">The new orientation of the entity.</param>
        public static OrientationChangedEvent GetEvent(
            Entity<Sim> entity,
            Orientation2 newOrientation)
        {
            // Both fields are written on every fetch, which replaces whatever orientation a
            // recycled instance still held.
            OrientationChangedEvent result = GetPooledInstance();
            result.Entity = entity;
            result.NewOrientation = newOrientation;
            return result;
        }
    }
}
