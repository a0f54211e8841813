namespace Carbon.Simulation
{
    using Carbon.Core;
    using Carbon.Core.Entities;
    using Carbon.Core.ExtensionMethods;
    using Carbon.Core.Numerics.Q64;
    using Carbon.Simulation.Data;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Lookups over an entity's ability order handler. Every method returns null or false when the
    /// entity has no handler.
    /// </summary>
    public static class AbilityOrderHelper
    {
        #region Ability Order

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AbilityOrder GetAbilityOrder(
            Entity<Sim> entity,
            ID<IAbilityOrderID> abilityOrderID,
            bool includeActive = true,
            bool includeQueued = true)
        {
            bool entityHasAction = entity.HasAbilityOrderHandler();
            if (!entityHasAction)
            {
                return null;
            }

            AbilityOrder foundActiveOrder = default;
            var handler = entity.GetAbilityOrderHandler();

            // Active orders are matched through each listed entity's current order, not the listed
            // record, so an entity that has moved on to another order no longer matches.
            if (includeActive && handler.ActiveAbilityOrders is not null)
            {
                for (var index = 0; index < handler.ActiveAbilityOrders.Length; ++index)
                {
                    var candidateOrder = handler.ActiveAbilityOrders[index];

                    // The continue skips the bad entry if the assertion does not stop execution.
                    if (!candidateOrder.Entity.HasAbilityOrderHandler())
                    {
                        Assert.That(
                            false,
                            "Action Order contained an entity with no Action Order Handler, this isn't allowed");
                        continue;
                    }

                    var abilityOrder = candidateOrder.Entity.GetCurrentAbilityOrder();

                    // Matched by ID checksum only. An entity with no current order never matches.
                    if (abilityOrder?.AbilityOrderID.Checksum == abilityOrderID.Checksum)
                    {
                        foundActiveOrder = abilityOrder;
                        break;
                    }
                }
            }

            // The queue is searched only when no active match was found, queued orders are allowed
            // and a queue exists, so an active match always wins over a queued one.
            if (foundActiveOrder is not null || includeQueued is false || handler.AbilityOrderQueue is null)
            {
                return foundActiveOrder;
            }

            var foundQueuedOrder = default(AbilityOrder);
            for (var index = 0; index < handler.AbilityOrderQueue.Length; ++index)
            {
                var candidateOrder = handler.AbilityOrderQueue[index];

                if (!candidateOrder.EntityAbilityOrderPair.Entity.HasAbilityOrderHandler())
                {
                    Assert.That(
                        false,
                        "Action Order contained an entity with no Action Order Handler, this isn't allowed");
                    continue;
                }

                var abilityOrder = candidateOrder.EntityAbilityOrderPair.AbilityOrder;

                if (abilityOrder.AbilityOrderID.Checksum == abilityOrderID.Checksum)
                {
                    foundQueuedOrder = abilityOrder;
                    break;
                }
            }

            return foundQueuedOrder;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsExecutingAbilityOrder(Entity<Sim> entity)
        {
            // An IdleOrder counts as not executing, the same as having no order.
            bool isActingOnEntity
                = entity.HasAbilityOrderHandler()
                  && !(entity.GetCurrentAbilityOrder() is null or IdleOrder);
            return isActingOnEntity;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasAbilityOrderContainingAbility(
            Entity<Sim> entity,
            AbilityAttributes abilityAttributes)
        {
            if (entity.HasAbilityOrderHandler() is false)
            {
                return false;
            }
            AbilityOrder currentAbilityOrder = entity.GetCurrentAbilityOrder();
            // The current order is checked first, then the queue front to back; the first match
            // wins.
            if (currentAbilityOrder is not null && currentAbilityOrder.Ability == abilityAttributes)
            {
                return true;
            }
            AbilityOrderData[] queuedAbilityOrders = entity.GetAbilityOrderHandler().AbilityOrderQueue;
            if (queuedAbilityOrders is null)
            {
                return false;
            }
            for (int i = 0; i < queuedAbilityOrders.Length; ++i)
            {
                var queuedAbilityOrder = queuedAbilityOrders[i].EntityAbilityOrderPair.AbilityOrder;
                if (queuedAbilityOrder.Ability == abilityAttributes)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same search order as HasAbilityOrderContainingAbility, but returns the matching order
        /// instead of a flag.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AbilityOrder GetAbilityOrderContainingAbility(
            Entity<Sim> entity,
            AbilityAttributes abilityAttributes)
        {
            if (entity.HasAbilityOrderHandler() is false)
            {
                return null;
            }
            AbilityOrder currentAbilityOrder = entity.GetCurrentAbilityOrder();
            if (currentAbilityOrder is not null && currentAbilityOrder.Ability == abilityAttributes)
            {
                return currentAbilityOrder;
            }
            AbilityOrderData[] queuedAbilityOrders = entity.GetAbilityOrderHandler().AbilityOrderQueue;
            if (queuedAbilityOrders is null)
            {
                return null;
            }
            for (int i = 0; i < queuedAbilityOrders.Length; ++i)
            {
                var queuedAbilityOrder = queuedAbilityOrders[i].EntityAbilityOrderPair.AbilityOrder;
                if (queuedAbilityOrder.Ability == abilityAttributes)
                {
                    return queuedAbilityOrder;
                }
            }
            return null;
        }

        #endregion
    }
}
