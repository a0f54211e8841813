using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Grid;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// The state of the simulation an entity is part of, as its children read it.
    /// </summary>
    public sealed class SimStateComponent
    {
        public Carbon.Sim.SimState CurrentState = Carbon.Sim.SimState.Running;
    }

    /// <summary>
    /// Who owns an entity: a person or the AI.
    /// </summary>
    public sealed class OwnedComponent
    {
        public OwnerType OwnerType;
    }

    public enum OwnerType
    {
        Human,
        AI,
    }

    /// <summary>
    /// An entity's navigation grid: the weights of its layer, which evaporate each frame, and
    /// whether it is processed for the first time.
    /// </summary>
    public sealed class SimNavigationGridComponent
    {
        public bool IsFirstProcess = true;
        public readonly WeightLayer GridWeightLayer = new WeightLayer();

        public sealed class WeightLayer
        {
            private readonly Dictionary<GridCellID, Real> mWeights = new Dictionary<GridCellID, Real>();

            /// <summary>
            /// Each weight loses half its value; weights that fall to nothing go.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Evaporate()
            {
                var cells = new List<GridCellID>(mWeights.Keys);
                foreach (GridCellID cell in cells)
                {
                    Real weight = mWeights[cell] / 2;
                    if (weight <= Real.Zero)
                    {
                        mWeights.Remove(cell);
                    }
                    else
                    {
                        mWeights[cell] = weight;
                    }
                }
            }
        }
    }

    /// <summary>
    /// The first and second teams of a two-team game, kept on the game's root entity.
    /// </summary>
    public sealed class Team1Component
    {
        public Team<Sim> Value;
    }

    public sealed class Team2Component
    {
        public Team<Sim> Value;
    }

    /// <summary>
    /// The debug picture of an influence map: the presentation colours its cells; the simulation
    /// draws nothing.
    /// </summary>
    public static class DebugMoveTextureComponent
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetColor(object texture, GridCell cell, int color)
        {
        }

        /// <summary>
        /// A team's colour at a cell value: the team's hue, brighter with the value.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetTeamColor(int teamIndex, int cellValue)
        {
            return (teamIndex & 0xFF) << 16 | (System.Math.Clamp(cellValue, 0, 255) & 0xFF);
        }
    }

    /// <summary>
    /// The commander of a game entity (a group's or a field's), as the AI finds it among the
    /// entity's ancestors.
    /// </summary>
    public sealed class CommanderComponent<TEntity> where TEntity : EntityType
    {
        public Entity<TEntity> Value;
    }

    /// <summary>
    /// The abilities a group has turned on for its members and those it turned off.
    /// </summary>
    public sealed class AIAssignedAbilityTransitionComponent
    {
        public readonly List<AIGroupAbilityActivationMap> Active = new List<AIGroupAbilityActivationMap>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Activate(AIGroupAbilityActivationMap map)
        {
            map.Active = true;
            if (!Active.Contains(map))
            {
                Active.Add(map);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Deactivate(AIGroupAbilityActivationMap map)
        {
            map.Active = false;
            Active.Remove(map);
        }
    }

    /// <summary>
    /// The influence maps of an ability's activation grid: the health potential of the members,
    /// the attacks.
    /// </summary>
    public sealed class HealthPotentialFieldComponent
    {
        public InfluenceMap<int> InfluenceMap = new InfluenceMap<int>();
    }

    public sealed class AttackGridComponent
    {
        public InfluenceMap<int> InfluenceMap = new InfluenceMap<int>();
    }

    /// <summary>
    /// An entity's vital as the AI group processor reads it.
    /// </summary>
    public sealed class VitalComponent
    {
        public Real CurrentValue;
    }

    /// <summary>
    /// The components of the entities a processor's pass visits.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class MatchesAttribute : Attribute
    {
        public readonly Type[] Components;

        public MatchesAttribute(params Type[] components)
        {
            Components = components;
        }
    }

    public static class MatchingEntityExtensions
    {
        /// <summary>
        /// Runs the pass on every entity with the components the pass's method names.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ForEachMatchingEntity(this EntityProcess<Sim, SimCreationPayload> entityProcess, Action<Entity<Sim>, IConsistencyRecord> pass, IConsistencyRecord consistencyRecord)
        {
            foreach (Entity<Sim> entity in Matching(entityProcess, pass))
            {
                pass(entity, consistencyRecord);
            }
        }

        /// <summary>
        /// Runs the pass on every child entity (one with a parent) with the components the pass's
        /// method names.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ForEachMatchingChildEntity(this EntityProcess<Sim, SimCreationPayload> entityProcess, Action<Entity<Sim>, IConsistencyRecord> pass, IConsistencyRecord consistencyRecord)
        {
            foreach (Entity<Sim> entity in Matching(entityProcess, pass))
            {
                if (entity.Parent.IsValid)
                {
                    pass(entity, consistencyRecord);
                }
            }
        }

        private static List<Entity<Sim>> Matching(EntityProcess<Sim, SimCreationPayload> entityProcess, Delegate pass)
        {
            var matching = new List<Entity<Sim>>();
            MatchesAttribute matches = pass?.Method.GetCustomAttribute<MatchesAttribute>();
            if (matches == null)
            {
                return matching;
            }
            foreach (Entity<Sim> entity in entityProcess.EntitySystem.Query())
            {
                bool all = true;
                foreach (Type component in matches.Components)
                {
                    if (!entity.HasComponentOfType(component))
                    {
                        all = false;
                        break;
                    }
                }
                if (all)
                {
                    matching.Add(entity);
                }
            }
            return matching;
        }
    }
}
