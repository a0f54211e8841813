/*
 * Holds the one setting of a basic notification trigger: a reference to the NotificationID to
 * play. It is kept in a field behind a plain get/set property and keyed by BasicTriggerEventID
 * through its generic base.
 */
using Carbon.Attributes;
using Carbon.Core;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation.Data
{
    public sealed class BasicNotificationEventTrigger : NotificationEventTriggerBase<BasicTriggerEventID>
    {
        private Reference<NotificationID> m_ID;

        [RequiredReference]
        [PropertyMetadata(true, "ID", "Notification",
        "Which NotificationID to play")]
        public Reference<NotificationID> ID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return m_ID;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                m_ID = value;
            }
        }
    }
}
