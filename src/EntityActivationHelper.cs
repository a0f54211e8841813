using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// Helper for entity activation.
    /// </summary>
    public static class EntityActivationHelper
    {
        /// <summary>
        /// Nothing here deactivates an entity, so it stays active once it has been activated.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsActive(Entity<Sim> entity, EntityActivationComponent component)
        {
            return component.ActivationCount > 0;
        }

        /// <summary>
        /// Counts the activation and, when asked, runs the activation action on the entity.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ActivateCapturableEntity(Entity<Sim> entity, EntityActivationComponent component, bool isStartActivation, bool runActivationAction, IEventBroadcaster eventBroadcaster)
        {
            ++component.ActivationCount;

            if (runActivationAction)
            {
                ActionHelper.TryExecuteAction(entity, component.Attributes.OnActivationAction?.Resolved, eventBroadcaster);
            }
        }
    }
}
