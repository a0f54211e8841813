/*
 * Builds an entity initializer that registers every inventory listed in a blueprint element with
 * StoreHelper. CreateInitializer captures the given broadcaster in a lambda, so every entity
 * initialized through it registers its inventories with that broadcaster. The element passed in
 * must be an InventoryLoadoutAttributes; the blueprint argument is accepted but not read.
 */
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public static class StoreInitializer<TEntity> where TEntity : EntityType
    {
        // Initialize instance var and static funcs
        private static void Initializer(Entity<TEntity> entity, EntityBlueprintElement attributes, EntityBlueprint entityBlueprint, IEventBroadcaster eventBroadcaster)
        {
            // The cast uses as, so the foreach below relies on the caller passing an
            // InventoryLoadoutAttributes element.
            InventoryLoadoutAttributes inventoryLoadoutAttrs = attributes as InventoryLoadoutAttributes;

            foreach (InventoryCapacityAttributes store in inventoryLoadoutAttrs.Inventories)
            {
                StoreHelper<TEntity>.RegisterInventory(entity, store, eventBroadcaster);
            }
        }

        public static EntityInitializer<TEntity> CreateInitializer(IEventBroadcaster entityProcess)
        {
            EntityInitializer<TEntity> storeInitializer = new EntityInitializer<TEntity>((Entity<TEntity> entity, EntityBlueprintElement attributes, EntityBlueprint entityBlueprint) =>
            {
                // The broadcaster captured from CreateInitializer is passed on each call; the
                // blueprint argument goes to Initializer but is not read.
                Initializer(entity, attributes, entityBlueprint, entityProcess);
            });

            return storeInitializer;
        }
    }
}
