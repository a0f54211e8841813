/*
 * Pairs tech attributes with a notification ID to form payloads. Those payloads are collected
 * under a tech trigger event, which inherits its event ID and requirement from the notification
 * trigger base.
 */
using LitJson;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Events;
using Carbon.Attributes;

namespace Carbon.Simulation.Data
{
    public class TechNotificationPayload
    {
        /// <summary>
        /// Both references are required and start as empty references rather than null.
        /// </summary>
        [RequiredReference]
        [PropertyMetadata(true, "Tech", "Notification", "The tech to validate")]
        public Reference<TechAttributes> Tech { get; set; } = new Reference<TechAttributes>();

        [RequiredReference]
        [PropertyMetadata(true, "ID", "Notification", "Which NotificationID to play")]
        public Reference<NotificationID> ID { get; set; } = new Reference<NotificationID>();

    }

    public sealed class TechNotificationEventTrigger : NotificationEventTriggerBase<TechTriggerEventID>
    {
        const int kExpectedInitialSize = 6;
        [PropertyMetadata(true, "TechNotifications", "Notification", "Collections of notifications to validate for this EventID")]
        public Collection<TechNotificationPayload> TechNotifications { get; set; } = new Collection<TechNotificationPayload>(kExpectedInitialSize);
    }


}
