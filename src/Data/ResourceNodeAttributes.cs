/*
 * Configures a harvestable node: how many harvesters it allows, the optimal number to assign,
 * whether harvesters are hidden while working, and the inventory it yields. Through
 * IHostAttributes it acts as a host whose capacity is MaxNumberOfHarvesters. It returns fixed
 * values for the other members, as GarrisonAttributes does.
 */
using Carbon.Attributes;
using Carbon.Core;
using LitJson;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class ResourceNodeAttributes : EntityBlueprintElement, IHostAttributes
    {
        private bool _hideHarvesters;
        int m_MaxNumberOfHarvesters;
        /// <summary>
        /// A single inventory with its capacity, unlike the collection that a harvester carries.
        /// </summary>
        InventoryCapacityAttributes m_Inventory;

        int m_OptimalAmount;

        [PropertyMetadata(true, "Hide Harvesters", "Host", "If true, the harvester will be hidden during harvesting")]
        public bool HideHarvesters
        {
            get { return _hideHarvesters; }
            set { _hideHarvesters = value; }
        }

        [ValueRange(MinValue = 0)]
        [PropertyMetadata(true, "Max Number Of Harvesters", "Harvest", "How many workers can harvest this node at the same time")]
        public int MaxNumberOfHarvesters
        {
            get { return m_MaxNumberOfHarvesters; }
            set { m_MaxNumberOfHarvesters = value; }
        }

        [ValueRange(MinValue = 0)]
        [PropertyMetadata(true, "Optimal Amount", "Harvest", "What is the optimal amount of harvesters to be assigned into this node.")]
        public int OptimalAmount
        {
            get { return m_OptimalAmount; }
            set { m_OptimalAmount = value; }
        }

        [PropertyMetadata(true, "Inventory", "Inventory", "The inventory this node will provide")]
        public InventoryCapacityAttributes Inventory
        {
            get { return m_Inventory; }
            set { m_Inventory = value; }
        }

        /// <summary>
        /// With MaxNumberOfHarvesters set to 4, the node reports a HostCapacity of 4, against a
        /// harvester occupant size of 1.
        /// </summary>
        [JsonIgnore]
        [PropertyMetadata(false,"","","")]
        int IHostAttributes.HostCapacity {get {return MaxNumberOfHarvesters;}}

        [JsonIgnore]
        [PropertyMetadata(false,"","","")]
        bool IHostAttributes.ClearAbilityOrderQueueOnLoad {get {return false;}}

        /// <summary>
        /// Reports the invalid Suid, as garrisons do.
        /// </summary>
        [JsonIgnore]
        [PropertyMetadata(false,"","","")]
        Suid IHostAttributes.HostSuid {get {return Suid.kInvalidSuidValue;}}

        [JsonIgnore]
        [PropertyMetadata(false, "", "", "")]
        bool IHostAttributes.ShowInUI { get { return false; } }
    }
}
