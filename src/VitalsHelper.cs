/*
 * Finds which of an entity's inventories are vitals and which of those is closest to empty.
 * GetVitalAttributes matches an inventory against the game's vitals list. GetMostCriticalVital
 * uses that match to filter the entity's store, and GetMostRelevantVitalInventoryID reduces the
 * result to its inventory attributes.
 */
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public static class VitalsHelper
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsVitalInventoryType(InventoryAttributes inventoryAttributes, GameAttributes gameAttributes)
        {
            // An inventory is a vital when one of the game's vitals tracks it.
            return GetVitalAttributes(inventoryAttributes, gameAttributes) != null;
        }

        /// <summary>
        /// The game's vital that tracks the inventory, or null when none does.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static VitalsAttributes GetVitalAttributes(InventoryAttributes inventoryAttributes, GameAttributes gameAttributes)
        {
            // A null inventory, null game attributes, or a null vitals list all give null instead
            // of throwing.
            if (inventoryAttributes == null || gameAttributes?.VitalAttributes == null)
            {
                return null;
            }

            foreach (var vitalReference in gameAttributes.VitalAttributes)
            {
                VitalsAttributes newVitalsAttr = vitalReference;
                // This is a linear scan, and the first vital whose tracked inventory is this same
                // object wins.
                if (newVitalsAttr != null && (InventoryAttributes)newVitalsAttr.TrackingInventory == inventoryAttributes)
                {
                    return newVitalsAttr;
                }
            }

            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Inventory GetMostCriticalVital<TEntity>(Entity<TEntity> entity, GameAttributes gameAttributes)
            where TEntity : EntityType
        {
            var mostDamagedVitalInventory = default(Inventory);
            // Starting at Real.MaxValue lets the first vital found always replace the initial
            // value.
            var mostDamagedVitalHealthRatio = Real.MaxValue;

            // An entity with no Store, or with no vital inventories, falls through and returns
            // default.
            if (entity.TryGetComponent(out Store<TEntity> store))
            {
                var inventories = store.InventoryManager.Inventories.Values;
                for(int i = 0; i < inventories.Count; i++)
                {
                    var inventory = inventories[i];

                    // Each check rescans the full vitals list, so the cost grows with inventories
                    // times vitals.
                    if (!IsVitalInventoryType(inventory.Attributes.Inventory, gameAttributes))
                    {
                        continue;
                    }

                    // The comparison is strict, so on a tie the earlier inventory is kept. For
                    // example, with vitals at 0.8 and 0.3 full, the 0.3 one is returned.
                    if (inventory.PercentFull < mostDamagedVitalHealthRatio)
                    {
                        mostDamagedVitalInventory = inventory;
                        mostDamagedVitalHealthRatio = inventory.PercentFull;
                    }
                }
            }

            return mostDamagedVitalInventory;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static InventoryAttributes GetMostRelevantVitalInventoryID<TEntity>(Entity<TEntity> entity, GameAttributes gameAttributes)
            where TEntity : EntityType
        {
            var mostDamagedVitalInventory = GetMostCriticalVital(entity, gameAttributes);

            // When no vital is found, or any link in the chain is null, the result is default.
            return mostDamagedVitalInventory?.Attributes?.Inventory ?? default(InventoryAttributes);
        }
    }
}
