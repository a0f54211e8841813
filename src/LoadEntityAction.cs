/*
 * Loads the principal as an occupant into the accessory host, or unloads it when it is already
 * inside. Execute checks membership in the host's LocatorData first. An occupant that is already
 * inside is removed at the position stored for it in LocationRootData.LocatablesToPreferredParent.
 * Otherwise it is added after capacity and stance-range checks. Each successful case publishes a
 * display event tagged with SimConstants.LoadAction.
 */
#region Using Directives

using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Locator;
using Carbon.Simulation.Constants;
using Carbon.Simulation.Data;
using Carbon.Core.Events;

#endregion

namespace Carbon.Simulation
{
    /// <summary>
    /// Action to load an occupant entity to a host entity.
    /// </summary>
    public sealed class LoadEntityAction : EntityAccessoryActionBase<LoadEntityActionProvider>
    {
        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ActionResult OnExecute(Entity<Sim> principal, Entity<Sim> accessory, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            // The principal is the occupant and the accessory is the host, and Execute takes the
            // host first.
            var occupantEntity = principal;
            var hostEntity = accessory;

            return Execute(hostEntity, occupantEntity, dependencies.EventBroadcaster);
        }

        /// <summary>
        /// Executes the provided load entity action provider.
        /// </summary>
        /// <param name="hostEntity">The host entity.</param>
        /// <param name="occupantEntity">The occupant entity.</param>
        /// <param name="eventBroadcaster">The event broadcaster.</param>
        /// <returns>ActionResult.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ActionResult Execute(Entity<Sim> hostEntity, Entity<Sim> occupantEntity, IEventBroadcaster eventBroadcaster)
        {
            var locationData = hostEntity.Data.Get<LocatorData>();
            if (locationData.IsInLocatable(occupantEntity))
            {
                // The lookup key is the occupant's weakly resolved locatable. Without a stored
                // position the unload fails and nothing is removed.
                if (!LocationRootData.LocatablesToPreferredParent.TryGetValue(
                    occupantEntity.Data.Get<LocatorData>().Locatable.WeakResolve(),
                    out var position))
                {
                    return ActionResult.FailureResult;
                }

                locationData.RemoveFromContainer(occupantEntity, position);
                var displayRemoveOccupantEvent = new DisplayRemoveOccupantEvent(hostEntity, occupantEntity, SimConstants.LoadAction);
                eventBroadcaster.PublishEvent(displayRemoveOccupantEvent);
                return ActionResult.SuccessResult;
            }

            // A host at full capacity fails without loading.
            if (locationData.IsInMaximumOccupantCapacity(occupantEntity, out _))
            {
                return ActionResult.FailureResult;
            }

            // Each failed check returns before AddToContainer, so no display event is published on
            // failure.
            if (!locationData.IsWithinStanceRange(occupantEntity))
            {
                return ActionResult.FailureResult;
            }

            if (!locationData.AddToContainer(occupantEntity))
            {
                return ActionResult.FailureResult;
            }

            // The add event is published only after AddToContainer succeeds.
            eventBroadcaster.PublishEvent(new DisplayAddOccupantEvent(hostEntity, occupantEntity, SimConstants.LoadAction));
            return ActionResult.SuccessResult;
        }
    }
}
