/*
 * Describes what follows an entity's death: up to three actions, aimed at the dying entity, its
 * killer and the killer's commander, plus two inventory rewards, one for each side. The element
 * only stores these settings as serialized, editable properties; running the actions and granting
 * the rewards is done by code that reads them.
 */
using Carbon.Attributes;
using Carbon.Core;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class DeathAttributes : EntityBlueprintElement
    {
        /// <summary>
        /// Each slot holds a Reference to a provider rather than an action itself. A provider
        /// builds its action through CreateAction, as the provider classes in this document do.
        /// </summary>
        private Reference<ActionProviderBase> _actionOnDyingEntity;
        private Reference<ActionProviderBase> _actionOnKillingEntity;
        private Reference<ActionProviderBase> _actionOnKillingEntityCmdr;
        /// <summary>
        /// Two separate collections, so the dying side and the killing side can be given different
        /// amounts.
        /// </summary>
        private InventoryCostCollection _inventoryRewardToDyingEntity;
        private InventoryCostCollection _inventoryRewardToKillingEntity;

        [PropertyMetadata(true, "Action On Dying Entity", "Actions", "The action to run against the dying entity")]
        public Reference<ActionProviderBase> ActionOnDyingEntity
        {
            get { return _actionOnDyingEntity; }
            set { _actionOnDyingEntity = value; }
        }

        [PropertyMetadata( true, "Action On Killing Entity", "Actions", "The action to run against the killing entity" )]
        public Reference<ActionProviderBase> ActionOnKillingEntity
        {
            get { return _actionOnKillingEntity; }
            set { _actionOnKillingEntity = value; }
        }

        [PropertyMetadata( true, "Action On Killing Entity Commander", "Actions", "The action to run against the killing entity's commander" )]
        public Reference<ActionProviderBase> ActionOnKillingEntityCommander
        {
            get { return _actionOnKillingEntityCmdr; }
            set { _actionOnKillingEntityCmdr = value; }
        }

        /// <summary>
        /// Going by the metadata labels, both rewards apply only when the kill involves a Hostile
        /// entity, not on every death.
        /// </summary>
        [PropertyMetadata(true, "Inventory Reward To Dying Entity (When Killed By Hostile)", "Inventory Rewards", "The inventory amounts awarded to the dying entity (or its owner) when it is killed by a Hostile entity")]
        public InventoryCostCollection InventoryRewardToDyingEntity
        {
            get { return _inventoryRewardToDyingEntity; }
            set { _inventoryRewardToDyingEntity = value; }
        }

        [PropertyMetadata(true, "Inventory Reward To Killing Entity (When Killing Hostile)", "Inventory Rewards", "The inventory amounts awarded to the killing entity (or its owner) when it has killed a Hostile entity")]
        public InventoryCostCollection InventoryRewardToKillingEntity
        {
            get { return _inventoryRewardToKillingEntity; }
            set { _inventoryRewardToKillingEntity = value; }
        }
    }
}
