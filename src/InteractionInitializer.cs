using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public static class InteractionInitializer
    {
        /// <summary>
        /// A targetable entity is announced to the targeting and one the player can control to
        /// the presentation, once its interaction element is initialized.
        /// </summary>
        private static void Initializer(Entity<Sim> entity, EntityBlueprintElement attributes,
            EntityBlueprint entityBlueprint, IEventBroadcaster eventBroadcaster)
        {
            var interactionAttributes = (InteractionAttributes)attributes;

            if (interactionAttributes.Targetable)
            {
                // Its attack target priority is the blueprint's (the lowest when it names none).
                TargetPriorityAttributes priority = entityBlueprint.FindElement<TargetPriorityAttributes>();
                entity.AddComponent(new TargetableComponent { Priority = priority != null ? priority.AttackTargetPriority : TargetPriorityHelper.GetDefaultAttackTargetPriority });
                eventBroadcaster.Post(TargetableCreatedEvent.GetEvent(entity));
            }

            if (interactionAttributes.PlayerControllable)
                eventBroadcaster.Post(PlayerControllableEntityCreatedEvent.GetEvent(entity));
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
