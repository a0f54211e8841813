/*
 * Pairs an inventory with the notification to play for it: one reference to InventoryAttributes
 * and one to NotificationID, both marked RequiredReference and both stored through plain
 * accessors.
 */
using Carbon.Attributes;
using Carbon.Core;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation.Data
{
    public class InventoryNotificationPayload
    {
        /// <summary>
        /// Both fields start as the default value of their Reference type and change only through
        /// the setters below, which do no checks.
        /// </summary>
        private Reference<InventoryAttributes> m_Inventory;
        private Reference<NotificationID> m_ID;

        [RequiredReference]
        [PropertyMetadata(true, "Inventory", "Notification",
        "The inventory to validate")]
        public Reference<InventoryAttributes> Inventory
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return m_Inventory;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                m_Inventory = value;
            }
        }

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
