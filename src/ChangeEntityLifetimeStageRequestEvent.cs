namespace Carbon.Simulation
{
    using System.Runtime.CompilerServices;
    using Carbon.Core.Entities;
    using Carbon.Core.Events;
    using Carbon.Core.Events.Systems;

    /// <summary>
    /// A request caching when an entity wants to create next lifetime stage.
    /// </summary>
    /// <typeparam name="TEntity">The entity.</typeparam>
    public sealed class ChangeEntityLifetimeStageRequestEvent<TEntity> : ExternalEvent<ChangeEntityLifetimeStageRequestEvent<TEntity>> where TEntity : EntityType
    {
        private Entity<TEntity> mEntity;
        private EntityLifetimeStage mNextStage;

        /// <summary>
        /// The entity that requests change to next stage.
        /// </summary>
        public Entity<TEntity> Entity { [MethodImpl(MethodImplOptions.NoInlining)] get { return mEntity; } [MethodImpl(MethodImplOptions.NoInlining)] private set { mEntity = value; } }
        /// <summary>
        /// The next lifetime stage that entity wants to create.
        /// </summary>
        public EntityLifetimeStage NextStage { [MethodImpl(MethodImplOptions.NoInlining)] get { return mNextStage; } [MethodImpl(MethodImplOptions.NoInlining)] private set { mNextStage = value; } }

        /// <summary>
        /// Creates a copy of this event.
        /// </summary>
        /// <returns>The copy.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ChangeEntityLifetimeStageRequestEvent<TEntity> Clone()
        {
            ChangeEntityLifetimeStageRequestEvent<TEntity> newEvent = ChangeEntityLifetimeStageRequestEvent<TEntity>.Pool.GetEvent();
            // Routing data is copied so the clone is dispatched like the source.
            newEvent.CopyRoomMapEvent(this);
            newEvent.Entity = Entity;
            newEvent.NextStage = NextStage;
            return newEvent;
        }

        /// <summary>
        /// Creates an event from the lifetime stage.
        /// </summary>
        /// <param name="entity">The entity requesting to create next stage.</param>
        /// <param name="nextStage">Next stage the entity wants to create.</param>
        /// <returns>The event.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ChangeEntityLifetimeStageRequestEvent<TEntity> GetEvent(Entity<TEntity> entity, EntityLifetimeStage nextStage)
        {
            ChangeEntityLifetimeStageRequestEvent<TEntity> ev = Pool.GetEvent();
            ev.mEntity = entity;
            ev.mNextStage = nextStage;
            return ev;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            Entity = null;
            // Release returns NextStage to Instantiation, the stage an entity is created in, not to
            // the enum default.
            NextStage = EntityLifetimeStage.Instantiation;
        }
    }
}
