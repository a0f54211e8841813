/*
 * Holds the data common to notification triggers: a value-type event ID that selects which event
 * fires them, and a reference to a requirement checked before the notification is sent.
 */
using System;
using Carbon.Core;
using Carbon.Core.Events;
using Carbon.Core.Utility;
using Carbon.Attributes;
using LitJson;

namespace Carbon.Simulation.Data
{
    public abstract class NotificationEventTriggerBase<TEventID> : IEventTrigger<TEventID>
    where TEventID : struct, IConvertible, IComparable, IFormattable
    {
        [PropertyMetadata(true, "Event ID", "Event", "The event to trigger off of")]
        public TEventID EventID { get; set; }

        /// <summary>
        /// Integer form of the event ID. It is hidden from the editor and not saved, but copied
        /// directly during data migration.
        /// </summary>
        [JsonIgnore(JsonIgnore.TargetFlags.Save)]
        [DirectCopyOnMigration]
        [PropertyMetadata(false, "", "", "")]
        public int EventIDInt { get; set; }

        [PropertyMetadata(true, "Requirement", "Requirement", "Requirement to validate for this notification to be send")]
        public Reference<RequirementBase> Requirement { get; set; } = new Reference<RequirementBase>();
    }
}
