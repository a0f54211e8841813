using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Processes;
using Carbon.Jobs;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// Attaches a pooled mover component to commanders and to non-autonomous squads when an entity
    /// is initialized.
    /// </summary>
    public static class MoverInitializer
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void Initializer(
            Entity<Sim> entity,
            EntityBlueprintElement attributes,
            EntityBlueprint entityBlueprint,
            EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            if (entity.EntityType == EntityCategory.Commander)
            {
                var owner = entityProcess.Entities.UnwrapCommander(entity);
                var extensions = attributes.As<CommanderSetupExtensions>();
                var currentMetaAttributes = entity.GetExtensionAttributes<CommanderMetaAttributes>(ExtensionIndexAttributes<CommanderMetaAttributes>.Default);
                
                // The component comes from a pool, so its movement attributes must be set before
                // it is attached.
                var component = MoverContainerPool.Reserve();
                component.Attributes = currentMetaAttributes.MovementAttributes;
                // For commanders the component goes on the unwrapped commander entity, not on the
                // initializing entity itself.
                owner.Components.SetComponent(component);
            }
            else if (entity.EntityType == EntityCategory.Squad)
            {
                // Autonomous squads never receive a mover component here.
                if (!entity.GetExtensionAttributes<SquadMetaAttributes>(ExtensionIndexAttributes<SquadMetaAttributes>.Default).Autonomous)
                {
                    // Faction values above 2 are logged as errors and get no mover, and faction 2
                    // is skipped silently, so only faction values 0 and 1 get a mover.
                    if(2 < entity.EntityType.GetTransientFaction(entity).Value)
                        The.Logger.Error($"On applying mover component an invalled faction was encountered in {entity}");
                    else if (2 != entity.EntityType.GetTransientFaction(entity).Value)
                    {
                        var component = MoverContainerPool.Reserve();
                        component.Attributes = entity.GetExtensionAttributes<SquadMetaAttributes>(ExtensionIndexAttributes<SquadMetaAttributes>.Default).MovementAttributes;
                        entity.Components.SetComponent(component);
                    }
                }

            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static EntityInitializer<Sim> CreateInitializer(
            EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            var entityInitializer = EntityInitializerPool.Reserve();
            // The lambda captures the entity process so that every entity initialized through this
            // initializer sees the same process.
            entityInitializer.OnInitialize += (entity, attributes, entityBlueprint) =>
                                              {
                                                  Initializer(entity, attributes, entityBlueprint, entityProcess);
                                              };
            return entityInitializer;
        }
    }
}
