/*
 * Looks through every entity that has both an owner and a position for the nearest one whose
 * commander's team differs from this entity's team, within a given radius. It compares squared
 * distances, starting from the squared radius, so no square root is taken.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Map;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// What an entity knows of its surroundings: the nearest enemy unit within a radius.
    /// </summary>
    public sealed class EntityStatsComponent
    {
        private readonly Entity<Sim> mEntity;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public EntityStatsComponent(Entity<Sim> entity)
        {
            mEntity = entity;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool HasEnemyWithinRange(RTSGameMap gameMap, TeamMap teamMap, Real radius, out Entity<Sim> enemy)
        {
            enemy = Entity<Sim>.None;
            // Without a position or an owner there is nothing to measure from, so the method
            // returns false with enemy left as None.
            if (!mEntity.TryGetComponent(out PositionComponent position) || !mEntity.TryGetComponent(out CommanderOwnership<Sim> ownership))
            {
                return false;
            }
            // The team is null when the owner has no Commander component. In that case any entity
            // whose commander has a non-null team counts as an enemy.
            TeamAttributes team = ownership.CommanderEntity.GetComponent<Commander<Sim>>()?.Team;
            // The squared radius is the starting bound. With radius 3 the bound is 9; a candidate
            // at squared distance 4 lowers it to 4, so only nearer candidates can replace that
            // one.
            Real nearest = radius * radius;
            foreach (Entity<Sim> other in mEntity.EntityManager.Query().HasAll<CommanderOwnership<Sim>>().HasAll<PositionComponent>())
            {
                Commander<Sim> otherCommander = other.GetComponent<CommanderOwnership<Sim>>().CommanderEntity.GetComponent<Commander<Sim>>();
                // Entities whose commander is missing, or is on the same team, are skipped; this
                // entity itself is always skipped this way.
                if (otherCommander == null || otherCommander.Team == team)
                {
                    continue;
                }
                Real distance = (other.GetComponent<PositionComponent>().Position2 - position.Position2).SqrMagnitude;
                // With <=, the last of several equally near enemies wins, and an enemy exactly at
                // the radius still counts.
                if (distance <= nearest)
                {
                    nearest = distance;
                    enemy = other;
                }
            }
            // The result is whether enemy was set: it is still None when nothing matched.
            return enemy.IsValid;
        }
    }
}
