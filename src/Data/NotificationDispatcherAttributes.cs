/*
 * Keeps three trigger collections, for basic, tech and inventory events, each mapping an event ID
 * type to the notification trigger it fires, and checks them once when the asset loads. OnLoad,
 * reached through IPostProcessed, tests the collections in a fixed order and throws
 * MalformedAttributeException at the first problem, so one bad collection stops the checks on
 * those after it. A null collection is treated as absent and skipped. Inventory triggers get one
 * extra check: each must also carry a non-null InventoryNotifications value.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Events;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class NotificationDispatcherAttributes : EntityBlueprintElement, IPostProcessed
    {
        /// <summary>
        /// Each field stays null unless set; all three properties return and store the collection
        /// object itself, so callers share it with this instance.
        /// </summary>
        private EventTriggerCollection<BasicTriggerEventID, BasicNotificationEventTrigger> m_BasicTriggers;
        private EventTriggerCollection<TechTriggerEventID, TechNotificationEventTrigger> m_TechTriggers;
        private EventTriggerCollection<InventoryTriggerEventID, InventoryNotificationEventTrigger> m_InventoryTriggers;

        [PropertyMetadata(true, "Basic notifications", "Notification",
        "The notification to trigger in response to basic gameplay event")]
        public EventTriggerCollection<BasicTriggerEventID, BasicNotificationEventTrigger> BasicNotifications
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return m_BasicTriggers;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                m_BasicTriggers = value;
            }
        }

        [PropertyMetadata(true, "Tech notifications", "Notification",
            "The notification to trigger in response to tech modified event")]
        public EventTriggerCollection<TechTriggerEventID, TechNotificationEventTrigger> TechNotifications
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return m_TechTriggers;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                m_TechTriggers = value;
            }
        }

        [PropertyMetadata(true, "Inventory notifications", "Notification",
           "The notification to trigger in response to an inventory event")]
        public EventTriggerCollection<InventoryTriggerEventID, InventoryNotificationEventTrigger> InventoryNotifications
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return m_InventoryTriggers;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                m_InventoryTriggers = value;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public NotificationDispatcherAttributes()
        { }

        /// <summary>
        /// Runs on load so that a bad trigger shows up now instead of when its event fires.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IPostProcessed.OnLoad(IAttributeDatabase attributeDB)
        {
            // The null test comes first so an empty slot is accepted; only a present collection
            // that fails IsValidCollection stops loading.
            if (m_BasicTriggers != null && !m_BasicTriggers.IsValidCollection())
            {
                // The exception carries the asset path and this class name, so the message points
                // at the asset that failed.
                throw new MalformedAttributeException(AssetPath, nameof(NotificationDispatcherAttributes), "Basic notifications are invalid.");
            }
            
            if (m_TechTriggers != null && !m_TechTriggers.IsValidCollection())
            {
                throw new MalformedAttributeException(AssetPath, nameof(NotificationDispatcherAttributes), "Tech notifications are invalid.");
            }

            if (m_InventoryTriggers != null)
            {
                // Validity is checked before the loop, so the per-trigger payload check only sees
                // collections that already passed.
                if (!m_InventoryTriggers.IsValidCollection())
                {
                    throw new MalformedAttributeException(AssetPath, nameof(NotificationDispatcherAttributes), "Inventory notifications are invalid.");
                }

                // Only a null InventoryNotifications is rejected; any non-null value passes,
                // whatever it contains. The first trigger found without one ends the load with an
                // exception.
                foreach (InventoryNotificationEventTrigger trigger in m_InventoryTriggers.Items)
                {
                    // Inventory triggers also carry payloads, so they are checked along with the
                    // trigger.
                    if (trigger.InventoryNotifications == null)
                    {
                        throw new MalformedAttributeException(AssetPath, nameof(NotificationDispatcherAttributes), "An inventory notification has no payloads.");
                    }
                }
            }
        }
    }
}
