/*
 * Runs a sub-action against one entity, treating that entity as the sub-action's principal, after
 * an optional requirement check. FilterEntityAndExecute first tests the filter requirement. It
 * then builds a fresh ActionContext aimed at the filtered entity and has the scheduler
 * force-execute the sub-action on the same thread. OnExecute and the static Execute both return
 * ActionResult.Succeeded without reading their arguments.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Utility.Profiler;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class AllEntitiesAction : PrincipalActionBase <AllEntitiesActionProvider>
    {
        protected sealed override ActionResult OnExecute(Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            return ActionResult.Succeeded;

        }

        public static ActionResult Execute(Entity<Sim> principal, ActionContext context,
            ActionProviderBase actionToExecute, RequirementBase filterRequirement, ActionDependencies dependencies, ActionThread thread)
        {
            return ActionResult.Succeeded;
        }

        /// <summary>
        /// Tries to execute an action on a specific entity, using said entity as a prinicpal.
        /// </summary>
        [CarbonProcess(CustomName = nameof(AllEntitiesAction) + nameof(FilterEntityAndExecute))]
        private static void FilterEntityAndExecute(
            Entity<Sim> principal,
            ActionContext actionContext,
            Entity<Sim> filteredEntity,
            ActionProviderBase action,
            RequirementBase filterRequirement,
            ActionDependencies dependencies,
            ActionThread thread)
        {
            // Apply the filter requirement
            if (filterRequirement != null)
            {
                // A null requirement lets every entity through. The principal is passed as both
                // the second and third argument. When the check fails, the entity is dropped
                // silently, with no result or log.
                if (!filterRequirement.IsFulfilled(filteredEntity, principal, principal))
                {
                    return;
                }
            }

            // Run all sub-actions
            // Create a new instance of the action context for each entity in filter
            var innerActionContext =
                new ActionContext(
                    filteredEntity,
                    null,
                    null,
                    actionContext.TargetState == ActionTargetState.CreateOmniTarget ? ActionTargetState.Entity : actionContext.TargetState,
                    Facing.Zero,
                    actionContext.SharedKeyValueStore);
            // The cancel event is assigned after construction, so the inner context shares the
            // outer context's cancel event.
            innerActionContext.CancelEvent = actionContext.CancelEvent;
            
            // The inner context maps an outer CreateOmniTarget state to Entity and passes every
            // other state through unchanged. It also reuses the outer SharedKeyValueStore, so each
            // per-entity run sees the same store. ForceExecute receives the filtered entity first
            // and the original principal second.
            dependencies.ActionScheduler.ForceExecute(action, filteredEntity, principal, innerActionContext, thread);
        }
    }
}
