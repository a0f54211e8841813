using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class ResourceNodeInitializer
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Initializer(Entity<Sim> entity,
            EntityBlueprintElement attributes,
            EntityBlueprint entityBlueprint,
            IEventBroadcaster eventBroadcaster)
        {
            // Core
			const string component0Key = "Resource Node Component";
			// The element read is the node's attributes themselves.
			ResourceNodeAttributes component0Attributes = 
			    attributes as ResourceNodeAttributes;
            ResourceNodeComponent<Sim> component0 = entity.AddComponent(ResourceNodeComponent<Sim>.Reserve(
			    component0Attributes));
           
            // The node's resource is an inventory of its store, which starts at its amount.
            const string component1Key = "Resource Node Inventory";
            var component1Attributes = component0Attributes.Inventory;
            StoreHelper<Sim>.RegisterInventory(entity, component1Attributes, eventBroadcaster);
            component0.Store = entity.GetComponent<Store<Sim>>();

            // Skipped without a broadcaster, leaving the node unknown to the harvest processor.
            eventBroadcaster?.Post(ResourceNodeComponentAttachedEvent.GetEvent(
                entity));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static EntityInitializer<Sim> CreateInitializer(
            IEventBroadcaster eventBroadcaster)
        {
            return (entity, attributes, entityBlueprint) => Initializer(
                entity, attributes, entityBlueprint, eventBroadcaster);
        }
    }
}
