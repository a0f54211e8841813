/*
 * Orders an entity to use an ability against the first target from the provider's target finder,
 * after first cancelling active orders it has for the same ability. OnExecute chooses whether the
 * principal or the context's principal is recorded as the issuing commander. It then forwards the
 * provider's settings to the static Execute, which builds the entity or location order, performs
 * the cancel and adds the new ability action to the event broadcaster.
 */
#region Using Directives

using System;
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;
using Carbon.Core.Events;

#endregion

namespace Carbon.Simulation
{
    /// <summary>
    /// Action to have an entity issue an ability order to another entity.
    /// </summary>
    public sealed class IssueAbilityOrderAction : PrincipalActionBase<IssueAbilityOrderActionProvider>
    {
        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ActionResult OnExecute(Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            var principalEntity = principal;
            // With IssueCommanderEntity set, the principal issues its own order; otherwise the
            // order is credited to the context's principal.
            var issuingCommander = ActionProvider.IssueCommanderEntity ? principal : context.Principal;

            return Execute(
                principalEntity,
                issuingCommander,
                ActionProvider.AbilityAttributes,
                ActionProvider.TargetFinderAttributes,
                ActionProvider.OrderQueueOption,
                dependencies.EventBroadcaster);
        }

        /// <summary>
        /// Executes the specified issue to entity.
        /// </summary>
        /// <param name="issueToEntity">The issue to entity.</param>
        /// <param name="issuingCommander">The issuing commander.</param>
        /// <param name="abilityAttributes">The ability attributes.</param>
        /// <param name="targetFinderAttributes">The target finder attributes.</param>
        /// <param name="orderQueueOption">The order queue option.</param>
        /// <param name="eventBroadcaster">The event broadcaster.</param>
        /// <returns>ActionResult.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ActionResult Execute(
            Entity<Sim> issueToEntity,
            Entity<Sim> issuingCommander,
            AbilityAttributes abilityAttributes,
            TargetFinderAttributesBase targetFinderAttributes,
            OrderQueueOption orderQueueOption,
            IEventBroadcaster eventBroadcaster)
        {
            // The order's execution count is the integer value of IndefiniteExecution.Yes, used as
            // it is.
            const int DEFAULT_ACTIONS_TO_ISSUE = (int)IndefiniteExecution.Yes;

            var entitiesToAttack = targetFinderAttributes.AbilityEntityTargets;
            var locationsToAttackAt = targetFinderAttributes.AbilityLocationTargets;

            // Entity targets win over location targets, and only index 0 of either list is used.
            if (entitiesToAttack.Count > 0)
            {
                var entityToAttack = entitiesToAttack[0];
                var abilityAttackOrder = new EntityAbilityOrder(
                    abilityAttributes,
                    issuingCommander,
                    entityToAttack.GetID(),
                    entityToAttack.IsCachedIDValid(),
                    DEFAULT_ACTIONS_TO_ISSUE,
                    false,
                    orderQueueOption);

                // If a unit is told to re-attack another target we need to make sure they stop what they are doing
                var tellToCancelAbility = new CancelAbilityOrderActionProvider(
                        abilityAttackOrder.AbilityToUse,
                        AbilityOrderStatusFilter.ActiveOnly,
                        true);
                // The cancel is performed before the new ability action is added to the
                // broadcaster, so a running order for this ability is asked to stop first.
                tellToCancelAbility.Perform(issueToEntity.ID, issueToEntity.IsCachedIDValid, issuingCommander.ID, issuingCommander.IsCachedIDValid, eventBroadcaster);

                AbilityActionPool.TryCreateAction(issueToEntity, abilityAttackOrder, out var abilityToExecute);
                eventBroadcaster.AddAction(abilityToExecute);
            }
            else if (locationsToAttackAt.Count > 0)
            {
                // This follows the entity branch but uses the first location target's position and
                // orientation.
                var locationToAttackAt = locationsToAttackAt[0];
                var abilityAttackOrder = new LocationAbilityOrder(
                    abilityAttributes,
                    issuingCommander,
                    locationToAttackAt.Location,
                    locationToAttackAt.Orientation,
                    DEFAULT_ACTIONS_TO_ISSUE,
                    false,
                    orderQueueOption);

                // If a unit is told to re-attack another target we need to make sure they stop what they are doing
                var tellToCancelAbility = new CancelAbilityOrderActionProvider(
                        abilityAttackOrder.AbilityToUse,
                        AbilityOrderStatusFilter.ActiveOnly,
                        true);
                tellToCancelAbility.Perform(issueToEntity.ID, issueToEntity.IsCachedIDValid, issuingCommander.ID, issuingCommander.IsCachedIDValid, eventBroadcaster);

                AbilityActionPool.TryCreateAction(issueToEntity, abilityAttackOrder, out var abilityToExecute);
                eventBroadcaster.AddAction(abilityToExecute);
            }
            else
            {
                // If both lists are empty, Execute throws InvalidOperationException instead of
                // returning a failure result.
                throw new InvalidOperationException("Neither an action target nor a location target was specified.  This will happen when enabling auto ability orders with out setting a target for the ability ot attack.");
            }

            // Success means the orders were handed to the broadcaster, not that the ability ran.
            return ActionResult.SuccessResult;
        }
    }
}
