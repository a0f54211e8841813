/*
 * Cancels a caster's running or queued orders for one ability type. For each matching order it
 * issues a new ability order that carries the original order ID and a cancellation mode. OnExecute
 * takes the ability, status filter and interruptibility flag from the provider and forwards them
 * to the static Execute. Execute builds each order through AbilityActionPool and hands the
 * resulting action to the event broadcaster.
 */
#region Using Directives

using System;
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Simulation.Data;
using Carbon.Core.Entities;
using Carbon.Core.Events;

#endregion

namespace Carbon.Simulation
{
    /// <summary>
    /// Action that cancels orders for an ability.
    /// </summary>
    /// <remarks>WARNING! If you use the "ActiveAndQueued" filter and the thread has more than one order in the action queue you will run into problems!</remarks>
    public sealed class CancelAbilityOrderAction : PrincipalActionBase<CancelAbilityOrderActionProvider>
    {
        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ActionResult OnExecute(Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            // The provider's settings are passed straight through; the thread and context play no
            // part.
            return Execute(
                principal,
                ActionProvider.AbilityToCancel,
                ActionProvider.AbilityOrderStatusFilter,
                ActionProvider.CanStopUninterruptible,
                dependencies.EventBroadcaster);
        }

        /// <summary>
        /// Executes the specified caster entity.
        /// </summary>
        /// <param name="casterEntity">The caster entity.</param>
        /// <param name="abilityToCancel">The ability to cancel.</param>
        /// <param name="orderStatusFilter">The order status filter.</param>
        /// <param name="canStopUninterruptible">if set to <c>true</c> [can stop uninterruptible].</param>
        /// <param name="eventBroadcaster">The event broadcaster.</param>
        /// <returns>ActionResult.</returns>
        /// <exception cref="InvalidOperationException">Unhandled AbilityOrderStatusFilter: " + orderStatusFilter</exception>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ActionResult Execute(
            Entity<Sim> casterEntity,
            AbilityAttributes abilityToCancel,
            AbilityOrderStatusFilter orderStatusFilter,
            bool canStopUninterruptible,
            IEventBroadcaster eventBroadcaster)
        {
            // Only ActiveOnly maps to Aggressive. Every other filter value, ActiveAndQueued
            // included, maps to Passive.
            var cancellationModeOption = orderStatusFilter == AbilityOrderStatusFilter.ActiveOnly
                ? OrderCancellationModeOption.Aggressive
                : OrderCancellationModeOption.Passive;

            var casterAbilityData = casterEntity.Data.Get<AbilityData>();

            // Both executing and queued orders are visited whatever the filter says; the filter
            // changes only the cancellation mode.
            foreach (var currentAbility in casterAbilityData.GetExecutingAndQueuedActions())
            {
                // Orders of another ability type are skipped. Interrupting orders are also skipped
                // when canStopUninterruptible is false.
                if (currentAbility.Type != abilityToCancel.Type ||
                    (currentAbility.IsInterrupting && !canStopUninterruptible))
                {
                    continue;
                }

                var entitiesToAttack = currentAbility.OrderData.TargetData.AbilityEntityTargets;
                var locationsToAttackAt = currentAbility.OrderData.TargetData.AbilityLocationTargets;

                // Entity targets take precedence. Only the first entity target is used, and
                // location targets are ignored whenever any entity target exists.
                if (entitiesToAttack.Count > 0)
                {
                    var entityToAttack = entitiesToAttack[0];
                    // The original OrderID and the chosen cancellation mode are carried into the
                    // new order, along with the constants 1 and false.
                    var localizedAbilityOrder = new EntityAbilityOrder(
                        currentAbility.AbilityData.Attributes,
                        casterEntity,
                        entityToAttack.GetID(),
                        entityToAttack.IsCachedIDValid(),
                        1,
                        false,
                        currentAbility.OrderID,
                        cancellationModeOption);

                    if (!AbilityActionPool.TryCreateAction(
                        casterEntity,
                        localizedAbilityOrder,
                        out var cancelABilityAction))
                    {
                        // A failed creation stops the loop at once. Actions already added for
                        // earlier orders stay with the broadcaster.
                        return ActionResult.GenericFailureResult;
                    }

                    eventBroadcaster.AddAction(cancelABilityAction);
                }
                else if (locationsToAttackAt.Count > 0)
                {
                    // This follows the entity case but uses the first location target's position
                    // and orientation.
                    var locationToAttack = locationsToAttackAt[0];
                    var locationAbilityOrder = new LocationAbilityOrder(
                        currentAbility.AbilityData.Attributes,
                        casterEntity,
                        locationToAttack.Location,
                        locationToAttack.Orientation,
                        1,
                        false,
                        currentAbility.OrderID,
                        cancellationModeOption);

                    if (!AbilityActionPool.TryCreateAction(
                            casterEntity,
                            locationAbilityOrder,
                            out var cancelABilityAction))
                    {
                        return ActionResult.GenericFailureResult;
                    }

                    eventBroadcaster.AddAction(cancelABilityAction);
                }
                else
                {
                    // A matching order with neither entity nor location targets throws
                    // InvalidOperationException.
                    throw new InvalidOperationException("Unhandled AbilityOrderStatusFilter: " + orderStatusFilter);
                }
            }

            // Success is also returned when no order matched.
            return ActionResult.SuccessResult;
        }
    }
}
