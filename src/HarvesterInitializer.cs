using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// Initializer for harvester entities: gives each one a pooled harvester component that starts
    /// in the shared harvesting state, plus a gather point.
    /// </summary>
    public sealed class HarvesterInitializer
    {
        #region Type Specific Initialization

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Initializer(Entity<Sim> entity, EntityBlueprintElement attributes, EntityBlueprint entityBlueprint, IEventBroadcaster eventBroadcaster)
        {
            // The component starts in the harvesting state singleton, so TransitionState to that
            // state type returns true at once without calling Enter.
            HarvesterAttributes harvesterAttributes = attributes as HarvesterAttributes;
            HarvesterSimComponent harvesterComponent = entity.AddPoolComponent(HarvesterSimComponent.Reserve(harvesterAttributes, HarvestingHarvestState.Create()));
            // Where the harvester looks for nodes and heads to.
            entity.AddComponent(new HarvesterNodeProximityComponent());
            entity.AddComponent(new HarvesterMovementComponent());

            // The harvester carries its cargo in its store, an inventory for each resource it can
            // harvest (its maximum is what it carries a trip).
            foreach (InventoryCapacityAttributes cargo in harvesterAttributes.Inventories)
            {
                StoreHelper<Sim>.RegisterInventory(entity, cargo, eventBroadcaster);
            }
        }

        #endregion

        #region Initializer Construction

        /// <summary>
        /// The lambda captures the broadcaster so Initializer, which is private and static, still
        /// receives it for every entity.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static EntityInitializer<Sim> CreateInitializer(IEventBroadcaster eventBroadcaster)
        {
            EntityInitializer<Sim> entityInitializer =
                (entity, attributes, entityBlueprint) => Initializer(entity, attributes, entityBlueprint, eventBroadcaster);

            return entityInitializer;
        }

        #endregion
    }
}
