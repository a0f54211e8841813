namespace Carbon.Simulation
{
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using Core.Entities;
    using Core.Events;
    using Core.ObjectManagement;
    using Core.ObjectManagement.Pooling;

    /// <summary>
    /// This event should be triggered when an ai group is created.
    /// </summary>
    public sealed class AIGroupCreatedEvent : ExternalEvent<AIGroupCreatedEvent>
    {
        /// <summary>
        /// Instances are recycled through this pool rather than allocated per event, so a released
        /// event must not be read again after it goes back.
        /// </summary>
        private static readonly IPool<AIGroupCreatedEvent> kPool = EventPools.For<AIGroupCreatedEvent>();

        /// <summary>
        /// Gets the entity of the ai group created.
        /// </summary>
        public Entity<Sim> AIGroupEntity { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        /// <summary>
        /// The group's commander, its group component and the attack wave it joins.
        /// </summary>
        public Entity<Sim> CommanderEntity => AIGroupEntity.GetComponent<AIGroupComponent<Sim>>()?.Commander ?? Entity<Sim>.Invalid;

        public AIGroupComponent<Sim> GroupComponent => AIGroupEntity.GetComponent<AIGroupComponent<Sim>>();

        public int AttackWaveIndex => 0;

        /// <summary>
        /// Makes an instance of the <see cref="AIGroupCreatedEvent"/> class.
        /// </summary>
        /// <param name="aiGroupEntity">The entity of the ai group.</param>
        /// <returns>An instance of the <see cref="AIGroupCreatedEvent"/> class.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AIGroupCreatedEvent GetEvent(Entity<Sim> aiGroupEntity)
        {
            Debug.Assert(aiGroupEntity.IsValid, "aiGroupEntity should be a valid entity.");

            // A pooled instance may carry no state from an earlier use; OnEventReleased clears it
            // before returning it here.
            var instance = kPool.GetObject();
            instance.AIGroupEntity = aiGroupEntity;
            // IsAlive is set last so the event counts as live only once its data is filled in.
            instance.IsAlive = true;
            return instance;
        }

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override AIGroupCreatedEvent Clone()
        {
            // A clone is a separate pooled instance sharing only the entity value, so releasing
            // one leaves the other intact.
            return GetEvent(AIGroupEntity);
        }

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            // Clearing to kNull before pooling keeps a stale group entity from leaking into the
            // next use of this instance.
            AIGroupEntity = Entity<Sim>.kNull;
            kPool.PutObject(this);
        }
    }
}
