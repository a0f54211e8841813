using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public static class InteractionInitializer
    {
        private static void Initializer(Entity<Sim> entity, EntityBlueprintElement attributes,
            EntityBlueprint entityBlueprint, IEventBroadcaster eventBroadcaster)
        {
            // An uninitialized world is set to 0 before the component check, so this happens even
            // without an interaction component.
            if (entity.World == Sim.kUninitializedWorld)
                entity.World = 0;

            if (!entity.HasComponent<InteractionComponent>())
                return;

            var toggleAction = InteractionComponent.Get(entity).ToggleAction;
            if (toggleAction == null)
                return;

            // The toggle action is disposed when the blueprint is destroyed, but only if the
            // entity is flagged for deletion by then.
            entityBlueprint.Destroying += (sender, args) =>
            {
                if (!entity.IsFlaggedForDeletion)
                    return;

                toggleAction.Dispose();
            };
        }

        public static EntityInitializer<Sim> CreateInitializer(IEventBroadcaster eventBroadcaster)
        {
            return (entity, attributes, blueprint) =>
            {
                Initializer(entity, attributes, blueprint, eventBroadcaster);
            };
        }
    }
}
