using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    ///     An action that turns the entity in the accessory slot into the principal and vice versa.
    /// </summary>
    public sealed class ReverseEntityAccessoryAction : EntityAccessoryActionBase<ReverseEntityAccessoryActionProvider>
    {
        /// <summary>
        ///     Creates a new <see cref="ReverseEntityAccessoryAction" /> with the provided Action definition.
        /// </summary>
        /// <param name="actionProvider"></param>
        public ReverseEntityAccessoryAction(ReverseEntityAccessoryActionProvider actionProvider) : base(actionProvider, false)
        {
        }

        #region Overrides of ActionBase<EntityAccessoryActionBase<ReverseEntityAccessoryActionProvider>>

        /// <inheritdoc />
        protected sealed override ActionResult OnExecute(Entity<Sim> principal, Entity<Sim> accessory, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            // The queued action runs with the accessory as its principal and the principal's own
            // target as its accessory, which swaps the two roles.
            var provider = (ActionProviderBase)mActionProvider.ActionToExecute;
            Target<Sim> priorAccessory = ActionHelper.GetAccessoryBasedOnEntity(principal);

            // The swapped action is queued as an event rather than run inline, so this action
            // succeeds before it runs.
            dependencies.EntityProcess.Post(EnqueueActionEvent.GetEvent(provider.Action, accessory, thread.ExecutingCommander, accessory, 
                                                                ActionCollectionCompletionEventType.RemoveComponent, priorAccessory, false, null, null, null));
            return ActionResult.Success;
        }

        #endregion
    }
}
