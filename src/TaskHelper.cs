/*
 * Reports whether any entity assigned to the validating commander has an enemy within the
 * configured radius and took damage from it recently.
 */
namespace Carbon.Simulation
{
    using System.Runtime.CompilerServices;
    using Carbon.Core;
    using Carbon.Core.Entities;
    using Carbon.Core.Numerics.Q64;
    using Carbon.Core.Services;
    using Carbon.Simulation.Data;

    public static class TaskHelper
    {
        /// <summary>
        /// Must be set before IsUnderAttack runs, since it supplies the enemy search radius.
        /// </summary>
        public static DolphinAIAttributes AIAttributes;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsUnderAttack(TaskValidationContext context)
        {
            // Go through my assigned entities
            var assignedEntities = context.Commander.GetComponent<AICommanderComponent>().AssignedEntities;
            for (var i = 0; i < assignedEntities.Count; ++i)
            {
                var entity = assignedEntities[i];
                var entityStatsComponent = entity.GetComponent<EntityStatsComponent>();
                if (entityStatsComponent.HasEnemyWithinRange(
                    context.RTSGameMap,
                    context.TeamMap,
                    AIAttributes.EnemiesWithinRangeCheckRadius,
                    out var enemy))
                {
                    var damageHistoryComponent = entity.GetComponent<DamageHistoryComponent>();
                    var inventoryAttributes = enemy.GetComponent<MaterialComponent>().Resource;
                    var timeSinceDamaged = damageHistoryComponent.GetDamageTakenFromSource(inventoryAttributes);
                    var isDamageAlreadyCalculated = damageHistoryComponent.CalculatedDamage.ContainsKey(inventoryAttributes);
                    // An entity whose damage from this resource is already in CalculatedDamage is
                    // skipped.
                    if (isDamageAlreadyCalculated)
                    {
                        continue;
                    }
                    var thirtySeconds = new Real(30);
                    var isDamageTakenRecently = timeSinceDamaged <= thirtySeconds;
                    // True needs the damage value to be at most 30 and the entity to have at least
                    // one AssistProbabilityComponent.
                    if (isDamageTakenRecently &&
                        entity.GetComponents<AssistProbabilityComponent>().Count > 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
