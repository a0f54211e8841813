using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// Attaches the pooled mover components to an entity whose blueprint has a mover element when
    /// the entity is initialized: its movement state machine (idle at first) over the mover's
    /// attributes, its move direction, velocity and awareness of others, and for a mover in three
    /// dimensions its 3D mover component.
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
            var currentMetaAttributes = (MoverAttributes)attributes;

            // The components come from pools, so their movement attributes are set before they
            // are attached.
            var moveDirection = entity.GetComponent<MoveDirection>() ?? entity.AddComponent(MoveDirection.Reserve());
            var component = MovementStateComponent.Reserve(currentMetaAttributes, moveDirection);
            entity.AddComponent(component);

            if (!entity.HasComponent<VelocityComponent>())
            {
                entity.AddComponent(VelocityComponent.Reserve());
            }

            // A mover is aware of the units near it, so it can avoid them.
            if (!entity.HasComponent<AwarenessComponent>())
            {
                entity.AddComponent(AwarenessComponent.Reserve());
            }

            // Only a mover in three dimensions gets the 3D mover component.
            if (currentMetaAttributes.MoverType == Dimensions.ThreeDimensional && !entity.HasComponent<Mover3DComponent>())
            {
                entity.AddComponent(Mover3DComponent.Reserve());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static EntityInitializer<Sim> CreateInitializer(
            EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // The lambda captures the entity process so that every entity initialized through this
            // initializer sees the same process.
            EntityInitializer<Sim> entityInitializer = (entity, attributes, entityBlueprint) =>
                                              {
                                                  Initializer(entity, attributes, entityBlueprint, entityProcess);
                                              };
            return entityInitializer;
        }
    }
}
