/*
 * Service bound to the attribute database that collects the IDs of the inventories listed in
 * CheckpointLookupAttributes.UnitInventorySave. Bind fills UnitInventoryIDList with each ID once,
 * in the order the lookup lists them. Unbind sets both the lookup and the list to null.
 */
using Carbon.Attributes;
using Carbon.Core.Services;
using Carbon.Simulation.Data;
using System.Collections.Generic;
using Carbon.Core.Collections.Extensions;

namespace Carbon.Simulation.SaveLoad
{
    public class CheckpointSaveService : IUse<Carbon.Attributes.IAttributeDatabase>
    {
        /// <summary>
        /// Set from the constructor argument and not read anywhere in this class.
        /// </summary>
        public bool IsCampaignMode;

        private CheckpointLookupAttributes mCheckpointLookupAttributes = null;

        public List<Suid> UnitInventoryIDList = new List<Suid>();

        public CheckpointSaveService(bool isCampaignMode)
        {
            IsCampaignMode = isCampaignMode;
        }

        void IUse<IAttributeDatabase>.Bind(IAttributeDatabase service)
        {
            mCheckpointLookupAttributes = service.GetAll<CheckpointLookupAttributes>().Single();
            
            if (mCheckpointLookupAttributes != null)
            {
                foreach (Reference<InventoryAttributes> unitInventory in mCheckpointLookupAttributes.UnitInventorySave)
                {
                    InventoryAttributes inventoryAttr = unitInventory;
                    // The Contains check keeps each ID once, even if the lookup lists the same
                    // inventory twice.
                    if (!UnitInventoryIDList.Contains(inventoryAttr.ID))
                    {
                        UnitInventoryIDList.Add(inventoryAttr.ID);
                    }
                }
            }
        }
        
        void IUse<Carbon.Attributes.IAttributeDatabase>.Unbind(Carbon.Attributes.IAttributeDatabase service)
        {
            // After unbinding, UnitInventoryIDList is null, not empty.
            mCheckpointLookupAttributes = null;
            UnitInventoryIDList = null;
        }
    }
}
