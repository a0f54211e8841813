/*
 * Configures a worker that gathers resources: interaction distance, search radius, harvest and
 * drop-off durations, the inventories it can carry, and actions fired by events.
 * HarvesterTriggerData pairs an optional inventory match with a required action.
 * HarvesterSimEventTrigger groups those pairs under one HarvesterTriggerEventID inside
 * EventTriggers. The class also reports itself as an occupant of fixed size with its own Suid,
 * matching the occupant interface the garrison types use.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Utility;
using LitJson;
using System;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class HarvesterAttributes : EntityBlueprintElement, IPostProcessed, IOccupantAttributes
    {
        /// <summary>
        /// Every harvester fills exactly one slot; for a node whose MaxNumberOfHarvesters is 3, the
        /// node reports 3 and each harvester reports 1.
        /// </summary>
        private const int kHarvesterOccupantSize = 1;

        /// <summary>
        /// Real comes from the Q64 numerics namespace, so these distances and durations use that
        /// type rather than float, unlike the fog of war intensities.
        /// </summary>
        Real m_MinInteractionDistance;
        [ValueRange(MinValue = 0)]
        [PropertyMetadata(true, "MinInteractionDistance", "Harvesting", 
            "How close the entity must be to interact with the resource node or the drop off entity AFTER it finish moving towards it.")]
        public Real MinInteractionDistance
        {
            get { return m_MinInteractionDistance; }
            set { m_MinInteractionDistance = value; }
        }

        Real m_ResourceNodeSearchRadius;
        [ValueRange(MinValue = 0)]
        [PropertyMetadata(true, "Resource Node Search Radius", "Harvesting", "How far the harvester is going to look for a new resource node.")]
        public Real ResourceNodeSearchRadius
        {
            get { return m_ResourceNodeSearchRadius; }
            set { m_ResourceNodeSearchRadius = value; }
        }

        Real m_HarvestDuration;
        [ValueRange(MinValue = 0)]
        [PropertyMetadata(true, "Harvest Duration", "Harvesting", "How long before the harvester extracts the resource node")]
        public Real HarvestDuration
        {
            get { return m_HarvestDuration; }
            set { m_HarvestDuration = value; }
        }

        Real m_DropOffDuration;
        [ValueRange(MinValue = 0)]
        [PropertyMetadata(true, "DropOff Duration", "Harvesting", "How long does it takes for the harvest to transfer the cargo to the commander's inventory")]
        public Real DropOffDuration
        {
            get { return m_DropOffDuration; }
            set { m_DropOffDuration = value; }
        }

        InventoryCapacityCollection m_Inventories;
        [PropertyMetadata(true, "Inventories", "Invetories", "Which inventories this entity can harvest")]
        public InventoryCapacityCollection Inventories
        {
            get { return m_Inventories; }
            set { m_Inventories = value; }
        }

        /// <summary>
        /// Typed by the event ID enum and the trigger class, so each entry is a
        /// HarvesterSimEventTrigger carrying its own EventID and its list of inventory-matched
        /// actions.
        /// </summary>
        EventTriggerCollection<HarvesterTriggerEventID,HarvesterSimEventTrigger> m_EventTriggers;
        [PropertyMetadata(true, "Event Triggers", "Events", "The action to run in response of a specific HarvesterTriggerEventID")]
        public EventTriggerCollection<HarvesterTriggerEventID,HarvesterSimEventTrigger> EventTriggers
        {
            get { return m_EventTriggers; }
            set { m_EventTriggers = value; }
        }

        /// <summary>
        /// The IPostProcessed hook has an empty body, so after loading the fields keep exactly
        /// their deserialized values.
        /// </summary>
        void IPostProcessed.OnLoad(IAttributeDatabase attributeDB)
        {
        }

        // IOccupantAttribute
        [JsonIgnore]
        [PropertyMetadata(false,"", "","")]
        int IOccupantAttributes.Size {get { return kHarvesterOccupantSize;} }
        /// <summary>
        /// Returns the element's own Suid, the same way GarrisonOccupantAttributes reports itself.
        /// </summary>
        [JsonIgnore]
        [PropertyMetadata(false,"", "","")]
        Suid IOccupantAttributes.OccupantSuid {get {return Suid;} }
    }

    /// <summary>
    /// One candidate response. The action is required, while the inventory reference has no
    /// RequiredReference and may be left unset.
    /// </summary>
    public sealed class HarvesterTriggerData
    {
        Reference<InventoryAttributes> m_InventoryRequirement;
        [PropertyMetadata(true, "Match Inventory Requirement", "Event trigger", "The inventory to match in order to trigger this event")]
        public Reference<InventoryAttributes> InventoryRequirement
        {
            get { return m_InventoryRequirement; }
            set { m_InventoryRequirement = value; }
        }

        Reference<ActionProviderBase> m_TriggeredAction;
        [RequiredReference]
        [PropertyMetadata(true, "Triggered Action", "Triggered Behaviour", "The action to trigger")]
        public Reference<ActionProviderBase> TriggeredAction
        {
            get { return m_TriggeredAction; }
            set { m_TriggeredAction = value; }
        }
    }

    /// <summary>
    /// One entry of the EventTriggers collection: an event ID plus the inventory-matched candidates
    /// for it.
    /// </summary>
    public sealed class HarvesterSimEventTrigger : IEventTrigger<HarvesterTriggerEventID>
    {
        HarvesterTriggerEventID m_EventID;
        [PropertyMetadata(true, "Event ID", "Event", "The event to trigger off of")]
        public HarvesterTriggerEventID EventID
        {
            get { return m_EventID; }
            set { m_EventID = value; }
        }

        /// <summary>
        /// An integer held beside EventID; JsonIgnore keeps it out of LitJson output.
        /// </summary>
        int m_EventIDInt;
        [DirectCopyOnMigration]
        [JsonIgnore]
        [PropertyMetadata(false,"","","")]
        public int EventIDInt
        {
            get { return m_EventIDInt; }
            set { m_EventIDInt = value; }
        }

        Collection<HarvesterTriggerData> m_HarvesterTriggers;
        [PropertyMetadata(true, "HarvesterTriggers", "Harvester Triggers", "Collections of possible actions to run based on the inventory.")]
        public Collection<HarvesterTriggerData> HarvesterTriggers
        {
            get { return m_HarvesterTriggers; }
            set { m_HarvesterTriggers = value; }
        }
    }
}
