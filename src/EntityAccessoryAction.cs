/*
 * Forwards a configured action to the accessory entity. On execution it unwraps the provider's
 * ActionToExecute into its action. It then posts an EnqueueActionEvent through the entity process
 * that runs that action on the accessory, issued by the executing commander.
 */
using Carbon.Core.Entities;
using Carbon.Simulation.Data;
using EntityType = Carbon.Core.Entities.Entity<Carbon.Simulation.Sim>;

namespace Carbon.Simulation
{
    /// <summary>
    /// Meta-action which enqueues another action to execute on the accessory entity
    /// </summary>
    public sealed class EntityAccessoryAction : EntityAccessoryActionBase<EntityAccessoryActionProvider>
    {
        public EntityAccessoryAction(EntityAccessoryActionProvider actionProvider)
        : base(actionProvider, false)
        {
        }

        /// <inheritdoc />
        protected sealed override ActionResult OnExecute(EntityType principal, EntityType accessory, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            var actionProvider = (ActionProviderBase)mActionProvider.ActionToExecute;
            // Success only means the enqueue request was posted. The forwarded action runs later,
            // when the event is handled, and its outcome does not change this result.
            dependencies.EntityProcess.Post(EnqueueActionEvent.GetEvent(actionProvider.Action, accessory, thread.ExecutingCommander, accessory, ActionCollectionCompletionEventType.RemoveComponent, context.Accessory, false, null, null, null));
            return ActionResult.Success;
        }
    }
}
