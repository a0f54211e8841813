namespace Carbon.Simulation
{
    using Carbon.Core.Entities;
    using Carbon.Core.Events;
    using Carbon.Core.Pooling;
    using Carbon.Core.Services;
    using Carbon.Core.Utility;
    using System.Runtime.CompilerServices;

    public class CommanderOwnershipChangedEvent<TEntity> : ExternalEvent<CommanderOwnershipChangedEvent<TEntity>> where TEntity : EntityType
    {
        public Entity<TEntity> OwnedEntity { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public Entity<TEntity> NewCommander { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public Entity<TEntity> OldCommander { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static CommanderOwnershipChangedEvent()
        {
#if UNITY_EDITOR || FORCE_RFR_CONFIG
            RegisterEventDescriptor(new ExternalEventDescriptor(0, "CommanderOwnershipChangedEvent<" + typeof(TEntity).Name + ">", typeof(CommanderOwnershipChangedEvent<TEntity>), GetEvent));
#endif
            Singleton<ExternalEventSubsystem>.Instance.RegisterEventType<CommanderOwnershipChangedEvent<TEntity>>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override CommanderOwnershipChangedEvent<TEntity> Clone()
        {
            var returnEvent = s_Registry.Get();

            returnEvent.OwnedEntity = OwnedEntity;
            returnEvent.NewCommander = NewCommander;
            returnEvent.OldCommander = OldCommander;

            return returnEvent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static CommanderOwnershipChangedEvent<TEntity> GetEvent(Entity<TEntity> ownedEntity, Entity<TEntity> newCommander, Entity<TEntity> oldCommander)
        {
            var returnEvent = s_Registry.Get();
            returnEvent.OwnedEntity = ownedEntity;
            returnEvent.NewCommander = newCommander;
            returnEvent.OldCommander = oldCommander;
            return returnEvent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            OwnedEntity = null;
            NewCommander = null;
            OldCommander = null;
        }
    }
}
