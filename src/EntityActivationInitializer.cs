/*
 * Builds the entity initializer that sets up activation for an entity created from a blueprint.
 * CreateInitializer captures the event broadcaster in a closure, so every call of the returned
 * initializer passes that same broadcaster on to the private Initializer.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public sealed class EntityActivationInitializer
    {
        /// <summary>
        /// The entity gets its activation component; one that starts active counts its first
        /// activation now, without its action.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Initializer(Entity<Sim> entity, EntityBlueprintElement attributes, EntityBlueprint entityBlueprint, IEventBroadcaster eventBroadcaster)
        {
            // The blueprint element must be an EntityActivationAttributes. Any other element type
            // makes this cast throw.
            var activationAttributes = (EntityActivationAttributes)attributes;
            var component = entity.AddComponent(EntityActivationComponent.Reserve(activationAttributes));

            if (activationAttributes.StartActive)
            {
                // Here isStartActivation is true and runActivationAction is false, so the
                // component's count goes from 0 to 1 and no action runs.
                EntityActivationHelper.ActivateCapturableEntity(entity, component, true, false, eventBroadcaster);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static EntityInitializer<Sim> CreateInitializer(IEventBroadcaster eventBroadcaster)
        {
            return new EntityInitializer<Sim>((entity, attributes, entityBlueprint) => Initializer(entity, attributes, entityBlueprint, eventBroadcaster));
        }

    }
}
