namespace Carbon.Simulation
{
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using Core.Entities;
    using Core.Events;
    using Core.ObjectManagement;
    using Core.ObjectManagement.Pooling;

    /// <summary>
    /// This event should be triggered when an ai group is destroyed.
    /// </summary>
    public sealed class AIGroupDestroyedEvent : ExternalEvent<AIGroupDestroyedEvent>
    {
        /// <summary>
        /// Pooled like the other interop events; an instance is reused after release, so holders
        /// must not keep it.
        /// </summary>
        private static readonly IPool<AIGroupDestroyedEvent> kPool = EventPools.For<AIGroupDestroyedEvent>();

        /// <summary>
        /// Gets the entity of the ai group destroyed.
        /// </summary>
        public Entity<Sim> Entity { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        /// <summary>
        /// Makes an instance of the <see cref="AIGroupDestroyedEvent"/> class.
        /// </summary>
        /// <param name="entity">The entity of the ai group.</param>
        /// <returns>An instance of the <see cref="AIGroupDestroyedEvent"/> class.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AIGroupDestroyedEvent GetEvent(Entity<Sim> entity)
        {
            Debug.Assert(entity.IsValid, "aiGroupEntity should be a valid entity.");

            // The pooled instance was reset to kNull on release, so every field is assigned here.
            var instance = kPool.GetObject();
            instance.Entity = entity;
            instance.IsAlive = true;
            return instance;
        }

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override AIGroupDestroyedEvent Clone()
        {
            // Cloning draws a fresh pooled instance, so each copy is released on its own.
            return GetEvent(Entity);
        }

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            // Reset before going back to the pool so a later GetEvent starts from an empty entity.
            Entity = Entity<Sim>.kNull;
            kPool.PutObject(this);
        }
    }
}
