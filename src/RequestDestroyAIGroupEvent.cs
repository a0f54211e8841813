namespace Carbon.Simulation
{
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using Core.Entities;
    using Core.Events;
    using Core.ObjectManagement;
    using Core.ObjectManagement.Pooling;

    /// <summary>
    /// This event should be used to request that an entity is really destroyed after it's been destroyed.
    /// </summary>
    /// <remarks>This event should be used carefully. If abused, that may lead to some memory leaks and long term bugs.
    /// In order to work, a karma needs to be attached to the entity to destroy.
    /// This allow for the karma to live until the group has been fully destroyed.
    /// Once the karma is destroyed, the entity is also destroyed.
    /// </remarks>
    public sealed class RequestDestroyAIGroupEvent : SynchronousEvent<RequestDestroyAIGroupEvent>
    {
        /// <summary>
        /// Pooled like the other requests; an instance is only valid between GetEvent and its
        /// release.
        /// </summary>
        private static readonly IPool<RequestDestroyAIGroupEvent> kPool = EventPools.For<RequestDestroyAIGroupEvent>();

        /// <summary>
        /// Gets the <see cref="Entity{T}" /> which should be destroyed.
        /// </summary>
        /// <remarks>This entity should embed a <see cref="KarmaRetribution" />.</remarks>
        public Entity<Sim> Entity { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        /// <summary>
        /// Makes an instance of the <see cref="RequestDestroyAIGroupEvent" /> class.
        /// </summary>
        /// <param name="entity">The <see cref="Entity{T}" /> which should be destroyed. This entity should embed a <see cref="KarmaRetribution" />.</param>
        /// <returns>An instance of the <see cref="RequestDestroyAIGroupEvent" /> class.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static RequestDestroyAIGroupEvent GetEvent(Entity<Sim> entity)
        {
            // The entity is checked only for validity, not for holding a KarmaRetribution; that
            // rule is left to the caller.
            Debug.Assert(entity.IsValid, "entity should not be invalid.");

            var instance = kPool.GetObject();
            // The destroyed entity is only stored here; the karma attached to it decides when it
            // is finally removed.
            instance.Entity = entity;
            instance.IsAlive = true;
            return instance;
        }

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            // Cleared before pooling so a recycled request never points at an already destroyed
            // entity.
            Entity = Entity<Sim>.kNull;
            kPool.PutObject(this);
        }
    }
}
