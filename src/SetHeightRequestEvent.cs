/*
 * Names a single entity as a synchronous event; GetEvent sets it on an instance from the base
 * GetEvent, and the event has no other payload and no Clone override.
 */
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public sealed class SetHeightRequestEvent : 
        Core.Events.SynchronousEvent<SetHeightRequestEvent>
    {
        /// <summary>
        /// Private setter: the entity can only be supplied through GetEvent(entity).
        /// </summary>
        public Core.Entities.Entity<Sim> Entity { 
            [MethodImpl(MethodImplOptions.NoInlining)]
            get; 
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set; }

        //-------------------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SetHeightRequestEvent GetEvent(Core.Entities.Entity<Sim> entity)
        {
            SetHeightRequestEvent ev = GetEvent();
            ev.Entity = entity;
            return ev;
        }

        //-------------------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {

        }
    }
}
