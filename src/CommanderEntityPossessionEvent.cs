namespace Carbon.Simulation
{
    using Carbon.Core.Entities;
    using Carbon.Core.Events;
    using Carbon.Core.Pooling;
    using Carbon.Core.Services;
    using Carbon.Core.Utility;
    using System.Runtime.CompilerServices;

    public class CommanderEntityPossessionEvent : ExternalEvent<CommanderEntityPossessionEvent>
    {
        /// <summary>
        /// Commander entity the element is coming from
        /// </summary>
        public Entity<Sim> FromCommanderEntity { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        /// <summary>
        /// Commander entity the element is going to
        /// </summary>
        public Entity<Sim> ToCommanderEntity { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        /// <summary>
        /// Controlling player of the owning entity
        /// </summary>
        public int ControllingPlayerIndex { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        /// <summary>
        /// Local player index
        /// </summary>
        public int LocalPlayerIndex { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static CommanderEntityPossessionEvent()
        {
#if UNITY_EDITOR || FORCE_RFR_CONFIG
            RegisterEventDescriptor(new ExternalEventDescriptor(0, typeof(CommanderEntityPossessionEvent).Name, typeof(CommanderEntityPossessionEvent), GetEvent));
#endif
            Singleton<ExternalEventSubsystem>.Instance.RegisterEventType<CommanderEntityPossessionEvent>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override CommanderEntityPossessionEvent Clone()
        {
            var returnEvent = s_Registry.Get();

            returnEvent.FromCommanderEntity = FromCommanderEntity;
            returnEvent.ToCommanderEntity = ToCommanderEntity;
            returnEvent.ControllingPlayerIndex = ControllingPlayerIndex;
            returnEvent.LocalPlayerIndex = LocalPlayerIndex;

            return returnEvent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static CommanderEntityPossessionEvent GetEvent(Entity<Sim> fromCommanderEntity, Entity<Sim> toCommanderEntity, int controllingPlayerIndex, int localPlayerIndex)
        {
            var returnEvent = s_Registry.Get();

            returnEvent.FromCommanderEntity = fromCommanderEntity;
            returnEvent.ToCommanderEntity = toCommanderEntity;
            returnEvent.ControllingPlayerIndex = controllingPlayerIndex;
            returnEvent.LocalPlayerIndex = localPlayerIndex;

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
