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
			// Keys must match the blueprint element's keys exactly.
			ResourceNodeAttributes component0Attributes = 
			    attributes.Get<ResourceNodeAttributes>(component0Key);
            entity.AddComponent(ResourceNodeComponent<Sim>.Reserve(
			    component0Attributes));
           
            const string component1Key = "Resource Post Spawn Attributes";
            var component1Attributes = attributes.Get<ResourcePostSpawnAttributes>(component1Key);
            entity.AddComponent(new ResourcePostSpawnComponent().Initialize(
                component1Attributes.IdleTimeLock,
                component1Attributes.AliveTimeLock,
                component1Attributes.TriggerIdleDespawn));

            // Skipped without a broadcaster, leaving the entity with no spatial component from
            // this path.
            eventBroadcaster?.Broadcast(AttachSpatialComponentEvent.GetEvent(
                entity,
                SpatialData.Position,
                SpatialData.Orientation,
                SpatialData.Scale));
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
