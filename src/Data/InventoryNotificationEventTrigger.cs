/*
 * Binds inventory trigger event IDs to a list of inventory notification payloads, which starts
 * with room for three entries. The event ID and requirement come from the shared notification
 * trigger base.
 */
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Events;

namespace Carbon.Simulation.Data
{
    public sealed class InventoryNotificationEventTrigger : NotificationEventTriggerBase<InventoryTriggerEventID>
    {
        const int kExpectedInitialSize = 3;
        [PropertyMetadata(true, "InventoryNotifications", "Notification", "Collections of notifications to validate for this EventID")]
        public Collection<InventoryNotificationPayload> InventoryNotifications { get; set; } = new Collection<InventoryNotificationPayload>(kExpectedInitialSize);
    }
}
