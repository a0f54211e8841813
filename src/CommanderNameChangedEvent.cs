using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.EventSerialization;
using Carbon.Core.Pooling;
using Carbon.Core.Services;
using Carbon.Core.Utility;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public class CommanderNameChangedEvent<TEntity> : ExternalEvent<CommanderNameChangedEvent<TEntity>> where TEntity : EntityType
    {
        public Entity<TEntity> CommanderEntity { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public string CommanderName { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static CommanderNameChangedEvent()
        {
#if UNITY_EDITOR || FORCE_RFR_CONFIG
            RegisterEventDescriptor(new ExternalEventDescriptor(0, "CommanderNameChangedEvent<" + typeof(TEntity).Name + ">", typeof(CommanderNameChangedEvent<TEntity>), GetEvent));
#endif
            Singleton<ExternalEventSubsystem>.Instance.RegisterEventType<CommanderNameChangedEvent<TEntity>>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override CommanderNameChangedEvent<TEntity> Clone()
        {
            var returnEvent = s_Registry.Get();

            returnEvent.CommanderEntity = CommanderEntity;
            returnEvent.CommanderName = CommanderName;

            return returnEvent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static CommanderNameChangedEvent<TEntity> GetEvent(Entity<TEntity> commander, string name)
        {
            var returnEvent = s_Registry.Get();
            returnEvent.CommanderEntity = commander;
            returnEvent.CommanderName = name;
            return returnEvent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            CommanderEntity = null;
            CommanderName = null;
        }
    }
}
