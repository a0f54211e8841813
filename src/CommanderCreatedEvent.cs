using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.EventSerialization;
using Carbon.Core.Pooling;
using Carbon.Core.Services;
using Carbon.Core.Utility;
using Carbon.Simulation.Data;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public class CommanderCreatedEvent<TEntity> : ExternalEvent<CommanderCreatedEvent<TEntity>> where TEntity : EntityType
    {
        public Entity<TEntity> CreatedEntityCommander { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public CommanderAttributes Attributes { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static CommanderCreatedEvent()
        {
#if UNITY_EDITOR || FORCE_RFR_CONFIG
            RegisterEventDescriptor(new ExternalEventDescriptor(0, "CommanderCreatedEvent<" + typeof(TEntity).Name + ">", typeof(CommanderCreatedEvent<TEntity>), GetEvent));
#endif
            Singleton<ExternalEventSubsystem>.Instance.RegisterEventType<CommanderCreatedEvent<TEntity>>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override CommanderCreatedEvent<TEntity> Clone()
        {
            var returnEvent = s_Registry.Get();

            returnEvent.CreatedEntityCommander = CreatedEntityCommander;
            returnEvent.Attributes = Attributes;

            return returnEvent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static CommanderCreatedEvent<TEntity> GetEvent(Entity<TEntity> commander, CommanderAttributes commanderAttributes)
        {
            var returnEvent = s_Registry.Get();
            returnEvent.CreatedEntityCommander = commander;
            returnEvent.Attributes = commanderAttributes;
            return returnEvent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            CreatedEntityCommander = null;
            Attributes = null;
        }
    }
}
