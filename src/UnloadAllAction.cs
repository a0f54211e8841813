/*
 * Empties a host by running the load action's provider once for each entity currently in the
 * host's locatable container. LoadEntityAction removes an occupant that is already inside its host
 * instead of adding it, and this loop hands it only entities that are already inside.
 */
#region Using Directives

using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Locator;
using Carbon.Simulation.Data;
using Carbon.Core.Events;

#endregion

namespace Carbon.Simulation
{
    /// <summary>
    /// Unload All Action.
    /// </summary>
    public sealed class UnloadAllAction : PrincipalActionBase<UnloadAllActionProvider>
    {
        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ActionResult OnExecute(Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            return Execute(principal, dependencies.EventBroadcaster);
        }

        /// <summary>
        /// Executes the specified host entity.
        /// </summary>
        /// <param name="hostEntity">The host entity.</param>
        /// <param name="eventBroadcaster">The event broadcaster.</param>
        /// <returns>ActionResult.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ActionResult Execute(Entity<Sim> hostEntity, IEventBroadcaster eventBroadcaster)
        {
            var locationData = hostEntity.Data.Get<LocatorData>();
            locationData.GetAllLocatablesCurrentlyInLocatableContainer(out var locatables);

            foreach (var currentEntity in locatables)
            {
                // A new provider is created for each occupant. The occupant's ID and validity flag
                // are passed first and the host's second.
                var unloadEntityAction = new LoadEntityActionProvider();
                unloadEntityAction.ExecuteAction(currentEntity.ID, currentEntity.IsCachedIDValid, hostEntity.ID, hostEntity.IsCachedIDValid, eventBroadcaster);
            }

            // Success is returned whatever the individual unloads did, and also for an empty host.
            return ActionResult.SuccessResult;
        }
    }
}
