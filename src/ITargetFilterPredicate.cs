/*
 * Entity predicate for target filtering that carries the targeting entity, its commander, the
 * filter data and the requirement flags, and lets a requirement flag be turned off.
 */
using Carbon.Core.Algorithms;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public interface ITargetFilterPredicate<TEntity> : IPredicate<Entity<TEntity>> where TEntity : EntityType
    {
        Entity<TEntity> TargetingEntity { get; }
        Entity<TEntity> TargetingCommander { get; }

        TargetFilterAttributes FilterAttributes { get; }
        TargetRequirements TargetRequirements { get; }

        void TurnOffRequirementFlag(TargetRequirements flag);
    }
}
