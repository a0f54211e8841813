/*
 * External event announcing that a capturable entity now has a new authoritative commander.
 * CapturableHelper.ChangeAuthoritativeCommander builds and broadcasts it right after storing the
 * commander on the component. GetEvent fills both entities, Clone copies them into a second
 * instance, and release resets them to Entity<Sim>.Null.
 */
namespace Carbon.Simulation
{
    using System.Runtime.CompilerServices;
    using Carbon.Core;
    using Carbon.Core.Entities;
    using Carbon.Core.Events;

    public sealed class CapturableAuthoritativeCommanderChangedEvent : ExternalEvent<CapturableAuthoritativeCommanderChangedEvent>
    {
        #region methods
        [MethodImpl(MethodImplOptions.NoInlining)]
        static CapturableAuthoritativeCommanderChangedEvent() { }

        public override CapturableAuthoritativeCommanderChangedEvent Clone()
        {
            // The copy is a separate instance from the parameterless GetEvent, with both entities
            // copied over and nothing else carried.
            var clone = GetEvent();
            clone.CapturableEntity = CapturableEntity;
            clone.NewAuthoritativeCommander = NewAuthoritativeCommander;
            return clone;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static CapturableAuthoritativeCommanderChangedEvent GetEvent
        (
            Entity<Sim> capturableEntity,
            Entity<Sim> newAuthoritativeCommander
        )
        {
            var ev = GetEvent();

            ev.CapturableEntity = capturableEntity;
            ev.NewAuthoritativeCommander = newAuthoritativeCommander;

            return ev;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            base.OnEventReleased();
            // Reset to Entity<Sim>.Null so a released instance refers to no entity until GetEvent
            // fills it again.
            CapturableEntity = Entity<Sim>.Null;
            NewAuthoritativeCommander = Entity<Sim>.Null;
        }
        #endregion // methods

        #region properties
        #region serializable properties
        /// <summary>
        /// Both properties have private setters, so only GetEvent, Clone and the release hook write
        /// them.
        /// </summary>
        public Entity<Sim> CapturableEntity
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }

        public Entity<Sim> NewAuthoritativeCommander
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }
        #endregion // serializable properties
        #endregion // properties
    }
}
