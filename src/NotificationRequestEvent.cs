/*
 * Carries the entity that set off a notification and the NotificationID to play, as an external
 * event. NotificationProcessor posts it through GetEvent only when a trigger or payload resolves
 * to a non-null ID, so events built there always carry one. Clone rebuilds the event through
 * GetEvent and then copies the base event parameters.
 */
using Carbon.Simulation.Data;
using System.Runtime.CompilerServices;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
    public sealed class NotificationRequestEvent : ExternalEvent<NotificationRequestEvent>
    {
        /// <summary>
        /// The Entity that is triggering this notification
        /// </summary>
        public Core.Entities.Entity<Sim> TriggeringEntity { 
            [MethodImpl(MethodImplOptions.NoInlining)]
            get; 
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set; }
	
        /// <summary>
        /// The ID of the basic trigger event
        /// </summary>
        public NotificationID Notification { 
            // Holds the NotificationID resolved from a dispatcher trigger or from an inventory or
            // tech payload, not the ID of the trigger event that matched.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get; 
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set; }

        //-------------------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override NotificationRequestEvent Clone()
        {
            NotificationRequestEvent clone = 
                GetEvent(TriggeringEntity, Notification);
            clone.CopyBaseParametersFrom(this);
            return clone;
        }

        //-------------------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static NotificationRequestEvent GetEvent(
            Core.Entities.Entity<Sim> triggeringEntity,
            NotificationID id)
        {
            NotificationRequestEvent ev = GetEvent();
            ev.TriggeringEntity = triggeringEntity;
            ev.Notification = id;
            return ev;
        }

        //-------------------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
        }
    }
}
