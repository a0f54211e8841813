namespace Carbon.Simulation
{
    using Carbon.Core.Entities;
    using Carbon.Core.Events;
    using Carbon.Core.Pooling;
    using Carbon.Core.Services;
    using Carbon.Core.Utility;
    using System.Runtime.CompilerServices;

    public class CommanderRelationChangedEvent : ExternalEvent<CommanderRelationChangedEvent>
    {
        /// <summary>
        /// Commander entity the from mod is coming from
        /// </summary>
        public Entity<Sim> FromCommanderEntity { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        /// <summary>
        /// Commander entity the from mod is going to
        /// </summary>
        public Entity<Sim> ToCommanderEntity { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        /// <summary>
        /// New diplomacy state
        /// </summary>
        public DiplomacyState NewState { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        /// <summary>
        /// Old diplomacy state
        /// </summary>
        public DiplomacyState OldState { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static CommanderRelationChangedEvent()
        {
#if UNITY_EDITOR || FORCE_RFR_CONFIG
            RegisterEventDescriptor(new ExternalEventDescriptor(0, typeof(CommanderRelationChangedEvent).Name, typeof(CommanderRelationChangedEvent), GetEvent));
#endif
            Singleton<ExternalEventSubsystem>.Instance.RegisterEventType<CommanderRelationChangedEvent>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override CommanderRelationChangedEvent Clone()
        {
            var returnEvent = s_Registry.Get();

            returnEvent.FromCommanderEntity = FromCommanderEntity;
            returnEvent.ToCommanderEntity = ToCommanderEntity;
            returnEvent.OldState = OldState;
            returnEvent.NewState = NewState;

            return returnEvent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static CommanderRelationChangedEvent GetEvent(Entity<Sim> fromCommanderEntity, Entity<Sim> toCommanderEntity, DiplomacyState oldState, DiplomacyState newState)
        {
            var returnEvent = s_Registry.Get();

            returnEvent.FromCommanderEntity = fromCommanderEntity;
            returnEvent.ToCommanderEntity = toCommanderEntity;
            returnEvent.OldState = oldState;
            returnEvent.NewState = newState;

            return returnEvent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            FromCommanderEntity = null;
            ToCommanderEntity = null;
        }
    }
}
