/*
 * Each lookup reads the entity's AbilityOrdersComponent, whose ActiveOrderStack holds running
 * orders with the current one last and whose OrderQueue holds orders waiting in line.
 * GetAbilityOrder matches by order ID and can walk the whole stack. The lookups by ability and
 * IsExecutingAbilityOrder see only the top of the stack, through GetCurrentAbilityOrder, plus the
 * queue. Nothing is kept between calls.
 */
namespace Carbon.Simulation
{
    using Carbon.Core;
    using Carbon.Core.Entities;
    using Carbon.Simulation.Data;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Lookups over an entity's ability orders (its AbilityOrdersComponent). Every method returns
    /// null or false when the entity has none.
    /// </summary>
    public static class AbilityOrderHelper
    {
        #region Ability Order

        /// <summary>
        /// Returns the order with this ID, or null. With includeActive false only the queue is
        /// searched, and with includeQueued false only the stack is; with both false the result is
        /// null without any scan.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AbilityOrder GetAbilityOrder(
            Entity<Sim> entity,
            ID<IAbilityOrderID> abilityOrderID,
            bool includeActive = true,
            bool includeQueued = true)
        {
            // Without the component there are no orders to search, so the result is null whichever
            // flags are set.
            bool entityHasAction = entity.TryGetComponent(out AbilityOrdersComponent handler);
            if (!entityHasAction)
            {
                return null;
            }

            AbilityOrder foundActiveOrder = default;

            // Active orders are searched newest first, the order the entity runs them in.
            if (includeActive)
            {
                // If two active orders share the ID, the one nearer the top wins; an empty stack
                // skips the loop.
                for (var index = handler.ActiveOrderStack.Count - 1; index >= 0; --index)
                {
                    var abilityOrder = handler.ActiveOrderStack[index];

                    // Matched by ID only.
                    if (abilityOrder.AbilityOrderID == abilityOrderID)
                    {
                        foundActiveOrder = abilityOrder;
                        break;
                    }
                }
            }

            // The queue is searched only when no active match was found and queued orders are
            // allowed, so an active match always wins over a queued one.
            if (foundActiveOrder is not null || includeQueued is false)
            {
                return foundActiveOrder;
            }

            var foundQueuedOrder = default(AbilityOrder);
            // The queue is walked from its front, so the earliest queued order with the ID is
            // returned.
            for (var index = 0; index < handler.OrderQueue.Count; ++index)
            {
                var abilityOrder = handler.OrderQueue[index];

                if (abilityOrder.AbilityOrderID == abilityOrderID)
                {
                    foundQueuedOrder = abilityOrder;
                    break;
                }
            }

            return foundQueuedOrder;
        }

        /// <summary>
        /// True only when the component exists, its state is ExecutingAbilityOrder and the active
        /// stack is not empty; that state with an empty stack still yields false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsExecutingAbilityOrder(Entity<Sim> entity)
        {
            // An entity running its automatic goal counts as not executing, the same as having no
            // order.
            bool isActingOnEntity
                = entity.TryGetComponent(out AbilityOrdersComponent abilityOrders)
                  && abilityOrders.ExecutionState == AbilityOrdersExecutionState.ExecutingAbilityOrder
                  && GetCurrentAbilityOrder(abilityOrders) is not null;
            return isActingOnEntity;
        }

        /// <summary>
        /// Checks the current order first, then the queue from its front. Orders below the top of
        /// the active stack are not checked, so an ability held only by such an order gives false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasAbilityOrderContainingAbility(
            Entity<Sim> entity,
            AbilityAttributes abilityAttributes)
        {
            if (entity.TryGetComponent(out AbilityOrdersComponent abilityOrders) is false)
            {
                return false;
            }
            AbilityOrder currentAbilityOrder = GetCurrentAbilityOrder(abilityOrders);
            if (currentAbilityOrder is not null && currentAbilityOrder.Ability == abilityAttributes)
            {
                return true;
            }
            var queuedAbilityOrders = abilityOrders.OrderQueue;
            for (int i = 0; i < queuedAbilityOrders.Count; ++i)
            {
                var queuedAbilityOrder = queuedAbilityOrders[i];
                if (queuedAbilityOrder.Ability == abilityAttributes)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same search as HasAbilityOrderContainingAbility, but it returns the order itself: the
        /// current order if it matches, else the first queued match, else null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AbilityOrder GetAbilityOrderContainingAbility(
            Entity<Sim> entity,
            AbilityAttributes abilityAttributes)
        {
            if (entity.TryGetComponent(out AbilityOrdersComponent abilityOrders) is false)
            {
                return null;
            }
            AbilityOrder currentAbilityOrder = GetCurrentAbilityOrder(abilityOrders);
            if (currentAbilityOrder is not null && currentAbilityOrder.Ability == abilityAttributes)
            {
                return currentAbilityOrder;
            }
            var queuedAbilityOrders = abilityOrders.OrderQueue;
            for (int i = 0; i < queuedAbilityOrders.Count; ++i)
            {
                var queuedAbilityOrder = queuedAbilityOrders[i];
                if (queuedAbilityOrder.Ability == abilityAttributes)
                {
                    return queuedAbilityOrder;
                }
            }
            return null;
        }

        /// <summary>
        /// The order the entity runs now: the newest on its active stack, or null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static AbilityOrder GetCurrentAbilityOrder(AbilityOrdersComponent abilityOrders)
        {
            // The count test returns null for an empty stack instead of indexing at -1.
            return abilityOrders.ActiveOrderStack.Count > 0
                ? abilityOrders.ActiveOrderStack[abilityOrders.ActiveOrderStack.Count - 1]
                : null;
        }

        #endregion
    }
}
