/*
 * Requests cancellation of an ability order on the principal by posting a cancel request that
 * carries the ability, an order-status filter and whether uninterruptible orders may be stopped.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class CancelAbilityOrderAction : PrincipalActionBase<CancelAbilityOrderActionProvider>
    {
        #region Constructor
        public CancelAbilityOrderAction(CancelAbilityOrderActionProvider actionProvider)
            : base(actionProvider) { }
        #endregion

        #region Execution
        protected override ActionResult OnExecute(Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            return Execute(
                principal,
                (AbilityAttributes)mActionProvider.Ability,
                mActionProvider.OrderStatus,
                mActionProvider.CanStopUninterruptible,
                dependencies.EntityProcess);
        }

        /// <summary>
        /// Static so the same request can be posted without an action instance; it returns Success
        /// once the event is posted, whether or not any order matches.
        /// </summary>
        public static ActionResult Execute(Entity<Sim> casterEntity, AbilityAttributes abilityToCancel, 
            AbilityOrderStatusFilter orderStatusFilter, bool canStopUninterruptible, IEventBroadcaster eventBroadcaster)
        {
            eventBroadcaster.Post(CancelAbilityOrderRequestEvent.GetEvent(
                casterEntity,
                abilityToCancel,
                orderStatusFilter,
                canStopUninterruptible));

            return ActionResult.Success;
        }

        #endregion
    }
}
