using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// Lookups that decide which inventories count as vitals and which of them is closest to
    /// depletion.
    /// </summary>
    public static class VitalsHelper
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsVitalInventoryType(InventoryAttributes inventoryAttributes, GameAttributes gameAttributes)
        {
            // InventoryID is used directly as an index into the game's inventory table.
            var inventoryIndex = inventoryAttributes.InventoryID;

            // The count test keeps the indexer in range. For example, with 3 inventories, ID 2
            // passes and ID 3 returns false without indexing.
            return gameAttributes.Inventories.Count >= inventoryIndex + 1 && gameAttributes.Inventories[inventoryIndex].Vitals != null;
        }

        /// <summary>
        /// Unlike IsVitalInventoryType, this does no range check; callers must pass an ID that is
        /// in range.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static VitalsAttributes GetVitalAttributes(InventoryAttributes inventoryAttributes, GameAttributes gameAttributes)
        {
            var inventoryIndex = inventoryAttributes.InventoryID;
            var newVitalsAttr = gameAttributes.Inventories[inventoryIndex].Vitals;

            return newVitalsAttr;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Inventory GetMostCriticalVital<TEntity>(Entity<TEntity> entity, GameAttributes gameAttributes)
            where TEntity : EntityType
        {
            // Stays null if the entity has no vital inventories.
            var mostDamagedVitalInventory = default(Inventory);
            // Starting at the maximum lets the first vital inventory always win the first
            // comparison.
            var mostDamagedVitalHealthRatio = Real.MaxValue;

            using(var inventories = entity.GetComponent<SimObjectInventoriesComponent>().Inventories.GetScopedPoolObject())
            {
                for(int i = 0; i < inventories.Value.Count; i++)
                {
                    var inventory = inventories.Value[i];

                    if (!IsVitalInventoryType(inventory.Attributes, gameAttributes))
                    {
                        continue;
                    }

                    // A strict less-than keeps the earliest inventory on ties. For example, two
                    // vitals at ratio 0.5 return the first one.
                    if (inventory.Vitals.HealthRatio < mostDamagedVitalHealthRatio)
                    {
                        mostDamagedVitalInventory = inventory;
                        mostDamagedVitalHealthRatio = inventory.Vitals.HealthRatio;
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

            // Returns the default attributes when no vital inventory exists.
            return mostDamagedVitalInventory?.Attributes ?? default(InventoryAttributes);
        }
    }
}
