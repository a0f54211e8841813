/*
 * Each InventoryCapacityAttributes describes one inventory an entity starts with: which inventory
 * it is, how much it starts with, how much it may hold and three behaviour flags.
 * InventoryCapacityCollection stores these entries keyed by the InventoryAttributes object that
 * each entry's reference points to, so an entry is looked up by inventory rather than by position.
 * InventoryLoadoutAttributes is the blueprint element that carries that collection for an entity.
 */
using Carbon.Attributes;
using Carbon.Core;
using LitJson;
using Numerics = Carbon.Core.Numerics;

namespace Carbon.Simulation.Data
{
    /// <summary>
    /// The settings of one inventory in a loadout; the fields back the public properties one to
    /// one.
    /// </summary>
    public class InventoryCapacityAttributes
    {
        private Reference<InventoryAttributes> inventory;
        private Numerics.Q64.Real startingAmount;
        /// <summary>
        /// Maximum starts at one and the hard cap at zero until data sets them; the unlimited flag,
        /// not a large Maximum, is what lifts the limit.
        /// </summary>
        private Numerics.Q64.Real maximum = Numerics.Q64.Real.One;
        private Numerics.Q64.Real capacityHardCap = Numerics.Q64.Real.Zero;
        private bool allowOvercapacity;
        private bool hasUnlimitedCapacity;
        private bool removedIfEmpty;

        /// <summary>
        /// Serialized under the name InventoryID rather than the property name, so stored data must
        /// use that key.
        /// </summary>
        [JsonElement(Name = "InventoryID")]
        [RequiredReference]
        [PropertyMetadata(MustOverride = true, Group = "Inventory", Description = "The ID used to identify the inventory.", Name = "Inventory ID")]
        public Reference<InventoryAttributes> Inventory { get { return inventory; } set { inventory = value; } }

        /// <summary>
        /// The value range only lets the editor refuse negative starting amounts; the setter itself
        /// accepts any value.
        /// </summary>
        [ValueRange(MinValue = 0)]
        [PropertyMetadata(MustOverride = true, Group = "Inventory", Description = "The starting amount of the inventory.", Name = "Starting Amount")]
        public Numerics.Q64.Real StartingAmount { get { return startingAmount; } set { startingAmount = value; } }

        [ValueRange(MinValue = 0)]
        [PropertyMetadata(MustOverride = true, Group = "Inventory", Description = "The maximum amount the inventory can hold (if not unlimited). If this value is bigger than the hard cap, the game will use the HardCap value", Name = "Maximum")]
        public Numerics.Q64.Real Maximum { get { return maximum; } set { maximum = value; } }

        /// <summary>
        /// This getter and setter only store the value; UpperLimit does not read it.
        /// </summary>
        [ValueRange(MinValue = 0)]
        [PropertyMetadata(MustOverride = true, Group = "Inventory", Description = "The value used when the Maximum property is over buffed. If the Maximum is bigger than the hard cap, the game will use the hard cap value", Name = "Capacity Hard Cap")]
        public Numerics.Q64.Real CapacityHardCap { get { return capacityHardCap; } set { capacityHardCap = value; } }

        [PropertyMetadata(MustOverride = true, Group = "Inventory", Description = "Whether the Inventory can go above its Cap.", Name = "Allow Overcapacity")]
        public bool AllowOvercapacity { get { return allowOvercapacity; } set { allowOvercapacity = value; } }

        [PropertyMetadata(MustOverride = true, Group = "Inventory", Description = "Whether the inventory has unlimited capacity.", Name = "Has Unlimited Capacity")]
        public bool HasUnlimitedCapacity { get { return hasUnlimitedCapacity; } set { hasUnlimitedCapacity = value; } }

        [PropertyMetadata(MustOverride = true, Group = "Inventory", Description = "Whether the inventory should be removed from the entity when it is empty.", Name = "Remove If Empty")]
        public bool RemoveIfEmpty { get { return removedIfEmpty; } set { removedIfEmpty = value; } }

        /// <summary>
        /// The highest amount the inventory may hold, as computed here from the unlimited flag and
        /// Maximum.
        /// </summary>
        public Numerics.Q64.Real UpperLimit
        {
            // With HasUnlimitedCapacity set, the limit is RealMath.IntMax whatever Maximum holds;
            // otherwise it is Maximum, so a Maximum of 50 gives a limit of 50.
            get { return HasUnlimitedCapacity ? RealMath.IntMax : Maximum; }
        }

        public override string ToString()
        {
            // Lists the settings in one line of text.
            return string.Format("Inventory: {0}, Start: {1}, Max: {2}, HardCap: {3}, AllowOvercapacity: {4}, RemoveIfEmpty: {5}", Inventory, StartingAmount, Maximum, CapacityHardCap, AllowOvercapacity, RemoveIfEmpty);
        }
    }


    /// <summary>
    /// Keys each entry by the inventory it targets, so lookups take the InventoryAttributes object
    /// itself.
    /// </summary>
    public class InventoryCapacityCollection : Core.Collections.KeyedCollection<InventoryAttributes, InventoryCapacityAttributes>
    {
        protected override InventoryAttributes GetKeyForItem(InventoryCapacityAttributes item)
        {
            // The key is the object the reference resolves to, so two references to the same
            // inventory share one key.
            return item.Inventory.Target;
        }
    }


    /// <summary>
    /// InventoryLoadout Attributes definitions
    /// </summary>
    [AttributeType]
    public sealed class InventoryLoadoutAttributes : EntityBlueprintElement
    {
        #region Construction
        /// <summary>
        /// Constructs an instance
        /// </summary>
        public InventoryLoadoutAttributes() : base() { }
        #endregion

        #region Properties
        /// <summary>
        /// One entry for each inventory the entity is given.
        /// </summary>
        private InventoryCapacityCollection inventories;
        [PropertyMetadata(MustOverride = true, Group = "Inventory Loadout", Description = "The inventories in the loadout", Name = "Inventories")]
        public InventoryCapacityCollection Inventories { get { return inventories; } set { inventories = value; } }
        #endregion
    }
}
