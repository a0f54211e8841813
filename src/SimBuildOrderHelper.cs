using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// The build order's rules: which rules are due, and the overflow rules (rules whose building
    /// produces beyond the unit cap).
    /// </summary>
    public static class SimBuildOrderHelper
    {
        /// <summary>
        /// Each rule whose time has come (its timer run down; it is then set to the interval), whose
        /// ability one of the production entities can use, and whose build the army size allows,
        /// is a build action.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CalculateBuildActions(
            Collection<Entity<Sim>> productionEntities,
            Collection<AIBuildRule> rules,
            Real intervalBetweenBuildRules,
            int maxMiningTier,
            int maxArmySize,
            int ownedCount,
            BuildOrderContext context,
            System.Action<AIBuildRule, int> onBuildAction)
        {
            for (int i = 0; i < rules.Count; ++i)
            {
                AIBuildRule rule = rules[i];
                if (rule?.Ability == null)
                {
                    continue;
                }
                if (rule.RecalockSchedularTimer > Real.Zero)
                {
                    continue;
                }
                if (maxArmySize > 0 && ownedCount >= maxArmySize)
                {
                    continue;
                }
                Entity<Sim> producer = Entity<Sim>.None;
                for (int e = 0; e < productionEntities.Count && !producer.IsValid; ++e)
                {
                    if (rule.Ability.CanInvoke(productionEntities[e]))
                    {
                        producer = productionEntities[e];
                    }
                }
                if (!producer.IsValid || !CanPay(rule.Ability, producer))
                {
                    continue;
                }
                rule.RecalockSchedularTimer = intervalBetweenBuildRules;
                onBuildAction(rule, i);
            }
        }

        /// <summary>
        /// The store can pay for what the ability produces: each production cost's inventory (the
        /// producer's commander's, or the producer's own) holds its amount. An ability that
        /// produces nothing costs nothing here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool CanPay(AbilityAttributes ability, Entity<Sim> producer)
        {
            var produce = ability.OnCastActions?.Value as ProduceEntityActionProvider;
            ProductionAttributes production = produce?.BlueprintToProduce?.Value?.FindElement<ProductionAttributes>();
            if (production?.InventoryCosts == null)
            {
                return true;
            }
            Entity<Sim> commander = CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(producer);
            for (int i = 0; i < production.InventoryCosts.Count; ++i)
            {
                InventoryCost cost = production.InventoryCosts[i];
                Entity<Sim> payer = cost.Recipient == CostRecipient.Commander ? commander : producer;
                Inventory inventory = payer.IsValid ? StoreHelper<Sim>.GetInventoryForEntity(payer, cost.Inventory) : null;
                if (inventory == null || inventory.CurrentAmount < cost.Amount)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Counts down the rules' timers by the frame's time.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void TickBuildRules(Collection<AIBuildRule> rules, Real elapsed)
        {
            for (int i = 0; i < rules.Count; ++i)
            {
                if (rules[i] != null && rules[i].RecalockSchedularTimer > Real.Zero)
                {
                    rules[i].RecalockSchedularTimer = Real.Max(Real.Zero, rules[i].RecalockSchedularTimer - elapsed);
                }
            }
        }

        /// <summary>
        /// Marks the rules whose ability produces at a building the board already holds a task for
        /// as overflow rules.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void FindOverflowBuildingFlags(Entity<Sim> playerEntity, TaskBoardComponent taskBoardComponent, Collection<AIBuildRule> rules)
        {
            for (int i = 0; i < rules.Count; ++i)
            {
                AIBuildRule rule = rules[i];
                if (rule?.Ability == null)
                {
                    continue;
                }
                rule.bIsOverflowBuildRule = taskBoardComponent.HasTask<TaskBase>(t => t.Ability == rule.Ability, t => t.Pending);
            }
        }

        /// <summary>
        /// The board has room for the rule's task: no task for its ability waits there.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CheckForBuildSchedulerAvailableSpaceForBuildRule(Entity<Sim> playerEntity, int index, Collection<AIBuildRule> rules)
        {
            if (index < 0 || index >= rules.Count || rules[index]?.Ability == null || !playerEntity.IsValid)
            {
                return false;
            }
            TaskBoardComponent board = playerEntity.GetComponent<TaskBoardComponent>();
            AbilityAttributes ability = rules[index].Ability;
            return board == null || !board.HasTask<TaskBase>(t => t.Ability == ability, t => t.Pending);
        }
    }
}
