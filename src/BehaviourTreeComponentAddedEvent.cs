namespace Carbon.Simulation
{
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using Core.Entities;
    using Core.Events;
    using Core.ObjectManagement;
    using Core.ObjectManagement.Pooling;
    using Simulation.BehaviourTree;

    /// <summary>
    /// This event should be triggered when a behaviour tree component is added.
    /// </summary>
    public sealed class BehaviourTreeComponentAddedEvent : ExternalEvent<BehaviourTreeComponentAddedEvent>
    {
        /// <summary>
        /// Instances come from this pool and return to it on release, so nothing should keep a
        /// reference past release.
        /// </summary>
        private static readonly IPool<BehaviourTreeComponentAddedEvent> kPool = EventPools.For<BehaviourTreeComponentAddedEvent>();

        /// <summary>
        /// Gets the entity of where has been attached the <see cref="AIBehaviourTreeAttributes" />.
        /// </summary>
        public Entity<Sim> Entity { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        /// <summary>
        /// Gets the <see cref="AIBehaviourTreeAttributes" /> of the entity.
        /// </summary>
        public AIBehaviourTreeAttributes BehaviourTreeAttributes { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        /// <summary>
        /// Makes an instance of the <see cref="BehaviourTreeComponentAddedEvent" /> class.
        /// </summary>
        /// <param name="entity">The entity of where has been attached the <see cref="AIBehaviourTreeAttributes" />.</param>
        /// <param name="behaviourTreeAttributes">The <see cref="AIBehaviourTreeAttributes" /> of the entity.</param>
        /// <returns>An instance of the <see cref="BehaviourTreeComponentAddedEvent" /> class.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static BehaviourTreeComponentAddedEvent GetEvent(Entity<Sim> entity, AIBehaviourTreeAttributes behaviourTreeAttributes)
        {
            Debug.Assert(entity.IsValid, "entity should be a valid entity.");
            // Only the reference to the attributes is stored, not a copy, so later changes to that
            // object show through this event.
            Debug.Assert(behaviourTreeAttributes != null, "behaviourTreeAttributes cannot be null.");

            var instance = kPool.GetObject();
            instance.Entity = entity;
            // The attributes object is shared with the entity that owns it; the event does not own
            // it.
            instance.BehaviourTreeAttributes = behaviourTreeAttributes;
            instance.IsAlive = true;
            return instance;
        }

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override BehaviourTreeComponentAddedEvent Clone()
        {
            // The clone shares the same attributes reference as the original rather than copying
            // it.
            return GetEvent(Entity, BehaviourTreeAttributes);
        }

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            Entity = Entity<Sim>.kNull;
            // Nulling the reference lets the pooled instance stop holding the attributes alive
            // while it sits in the pool.
            BehaviourTreeAttributes = null;
            kPool.PutObject(this);
        }
    }
}
