/*
 * Declares an action that fetches entities from a register on an interacted entity and places them
 * into the action context. OnExecute and the static Execute both return ActionResult.Succeeded.
 * The per-entity callback OnRequest has an empty body.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Utility.Profiler;
using Carbon.Simulation.Data;
using Carbon.Core.Events;
using Carbon.Core.Special;

namespace Carbon.Simulation
{
    /// <summary>
    /// Fetches key entities of a specific register on an interacted entity, and sets them to the new interaction context
    /// </summary>
    public sealed class RequestRegisteredEntityAction : PrincipalActionBase<RequestRegisteredEntityActionProvider>
    {
        [CarbonProcess(CustomName =nameof(RequestRegisteredEntityAction))]
        protected sealed override ActionResult OnExecute(Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            return ActionResult.Succeeded;
        }

        /// <summary>
        /// The context is passed by ref, so edits made here would land in the caller's
        /// ActionContext. As written it is left unchanged, and Succeeded is returned for every
        /// requestMode and contextMode.
        /// </summary>
        [CarbonProcess(CustomName =nameof(RequestRegisteredEntityAction))]
        public static ActionResult Execute(Entity<Sim> registryOwner,
                                            EntityRegistryKeyAttributes register,
                                            RequestRegisteredMode requestMode,
                                            ContextEditMode contextMode,
                                            ref ActionContext context,
                                            IEventBroadcaster eventBroadcaster)
        {
            return ActionResult.Succeeded;
        }

        /// <summary>
        /// Empty body, so nothing happens for a requested entity.
        /// </summary>
        [CarbonProcess(CustomName =nameof(RequestRegisteredEntityAction)+nameof(OnRequest))]
        private static void OnRequest(Entity<Sim> requestedEntity)
        {
        }
    }
}
