using System;
using Carbon.Audio;
using Carbon.Core;
using Carbon.Simulation.Data;
using Carbon.Core.Components;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Map;
using Carbon.Core.Services;
using Carbon.Core.Pipeline;
using Carbon.Core.Diagnostics;
using System.Runtime.CompilerServices;
using Carbon.Core.Grid;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{    
    /// <summary>
    /// Keeps team influence maps up to date with defenses and ability areas.
    /// </summary>
    public sealed class InfluenceMapProcessor : SimProcessorBase, IUse<TeamMap>, IUse<RTSGameMap>
    {
        private static readonly Name sNoOpName;
        
        /// <summary>
        /// Cell size of the base defense grid, in grid units.
        /// </summary>
        private const int kBaseDefenseMapCellSize = 16;
        
        /// <summary>
        /// The delegate is cached once so the per-entity loop does not allocate.
        /// </summary>
        private readonly Action<Entity<Sim>, IConsistencyRecord> mProcessInfluenceMapDelegate;

        /// <summary>
        /// Cell modifiers that add or remove an ability's footprint from a map.
        /// </summary>
        private readonly InfluenceMap<int>.CellValueModifier mDecreaseAbilityGridValue;

        private readonly InfluenceMap<int>.CellValueModifier mIncreaseAbilityGridValue;

        private RTSGameMap mRTSGameMap;

        private TeamMap mTeamMap;

        private EntityProcess<Sim, SimCreationPayload> mEntityProcess;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public InfluenceMapProcessor()
            : base(SimProfilerCategory.AI, nameof(InfluenceMapProcessor))
        {
            mProcessInfluenceMapDelegate = ProcessInfluenceMap;
            mIncreaseAbilityGridValue = InfluenceMapHelper.IncreaseAbilityGridValue;
            mDecreaseAbilityGridValue = InfluenceMapHelper.DecreaseAbilityGridValue;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            mEntityProcess = entityProcess;
            InfluenceMapComponent<int>.InitializePooledComponentID(entityProcess.EntitySystem, entityProcess.ComponentPools);

            // Handlers are removed in OnShutdown, one for one.
            entityProcess.AddHandler<AbilityOrderTransitionEvent>(AbilityOrderTransitionEventHandler);
            entityProcess.AddHandler<EnqueueAbilityOrderEvent>(EnqueueAbilityOrderEventHandler);
            entityProcess.AddHandler<TeamInitializationCompleteEvent>(TeamInitializationCompleteEventHandler);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            entityProcess.RemoveHandler<AbilityOrderTransitionEvent>(AbilityOrderTransitionEventHandler);
            entityProcess.RemoveHandler<EnqueueAbilityOrderEvent>(EnqueueAbilityOrderEventHandler);
            entityProcess.RemoveHandler<TeamInitializationCompleteEvent>(TeamInitializationCompleteEventHandler);

            mEntityProcess = null;
            InfluenceMapComponent<int>.ShutdownPooledComponentID();
        }

        /// <summary>
        /// Each commander's base defense map is rebuilt from its units every frame.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            entityProcess.EntitySystem.Query().HasAll<InfluenceMapComponent<int>>().Do(mProcessInfluenceMapDelegate, consistencyRecord);
        }

        /// <summary>
        /// A commander's base defense map holds one point of influence per unit it owns, in the
        /// cell the unit stands in; units off the map add nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessInfluenceMap(Entity<Sim> commander, IConsistencyRecord consistencyRecord)
        {
            InfluenceMap<int> baseDefenseMap = commander.GetComponent<InfluenceMapComponent<int>>().BaseDefenseMap;
            if (baseDefenseMap.GridRect == null || baseDefenseMap.CellCount == 0)
            {
                consistencyRecord?.NoOp(sNoOpName);
                return;
            }

            baseDefenseMap.Clear();
            foreach (Entity<Sim> unit in mEntityProcess.EntitySystem.Query().HasAll<CommanderOwnership<Sim>>().HasAll<PositionComponent>())
            {
                // A weapon is no unit of its own: it stands where its holder stands.
                if (unit.GetComponent<CommanderOwnership<Sim>>().CommanderEntity != commander || unit.Has<Weapon>())
                {
                    continue;
                }

                Vector2 position = unit.GetComponent<PositionComponent>().Position2;
                if (baseDefenseMap.GridRect.Contains(position))
                {
                    baseDefenseMap.ModifyValue(position, InfluenceMapHelper.IncreaseDefenseGridValue);
                }
            }

            consistencyRecord?.AddElement(baseDefenseMap.Name, baseDefenseMap.SumOfAllValues().Value);
        }

        /// <summary>
        /// An area ability's order that starts marks its area in its commander's active area map;
        /// one that ends (stopped or cancelled) takes the mark back, and its targeting mark with it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AbilityOrderTransitionEventHandler(AbilityOrderTransitionEvent ev)
        {
            if (!HasArea(ev.Ability) || !TryGetCommanderMaps(ev.CasterEntity, out InfluenceMapComponent<int> maps))
            {
                return;
            }

            switch (ev.ToState)
            {
                case AbilityOrderStatus.Started:
                    ModifyAbilityArea(GetAbilityMap(maps, maps.ActiveAOEAbilitiesMap, ev.Ability), ev.Ability, ev.Target, mIncreaseAbilityGridValue);
                    break;
                case AbilityOrderStatus.Stopped:
                case AbilityOrderStatus.Cancelled:
                    if (maps.ActiveAOEAbilitiesMap.TryGetValue(ev.Ability, out InfluenceMap<int> activeMap))
                    {
                        ModifyAbilityArea(activeMap, ev.Ability, ev.Target, mDecreaseAbilityGridValue);
                    }
                    if (maps.AbilitiesTargetingMaps.TryGetValue(ev.Ability, out InfluenceMap<int> targetingMap))
                    {
                        ModifyAbilityArea(targetingMap, ev.Ability, ev.Target, mDecreaseAbilityGridValue);
                    }
                    break;
            }
        }

        /// <summary>
        /// An order for an area ability marks the areas it targets in its commander's targeting map
        /// as soon as it is queued.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void EnqueueAbilityOrderEventHandler(EnqueueAbilityOrderEvent ev)
        {
            if (!HasArea(ev.Ability) || !TryGetCommanderMaps(ev.IssuingCommander, out InfluenceMapComponent<int> maps))
            {
                return;
            }

            InfluenceMap<int> targetingMap = GetAbilityMap(maps, maps.AbilitiesTargetingMaps, ev.Ability);
            for (int i = 0; i < ev.Targets.Count; ++i)
            {
                ModifyAbilityArea(targetingMap, ev.Ability, ev.Targets[i], mIncreaseAbilityGridValue);
            }
        }

        /// <summary>
        /// Once the teams and their commanders are made, every commander gets its influence maps: a
        /// base defense map over the whole game map in cells of the base defense cell size.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TeamInitializationCompleteEventHandler(TeamInitializationCompleteEvent ev)
        {
            GridRect mapRect = mRTSGameMap.GridRect;
            ushort columns = (ushort)System.Math.Max(1, (mapRect.Columns + kBaseDefenseMapCellSize - 1) / kBaseDefenseMapCellSize);
            ushort rows = (ushort)System.Math.Max(1, (mapRect.Rows + kBaseDefenseMapCellSize - 1) / kBaseDefenseMapCellSize);
            Real cellSize = mapRect.CellWidth * kBaseDefenseMapCellSize;

            foreach (Entity<Sim> commander in mEntityProcess.EntitySystem.Query().HasAll<Commander<Sim>>())
            {
                if (commander.HasComponent<InfluenceMapComponent<int>>())
                {
                    continue;
                }

                InfluenceMapComponent<int> maps = commander.AddComponent(InfluenceMapComponent<int>.Reserve());
                maps.BaseDefenseMap.Initialise(new Name("BaseDefense:" + commander.Id), columns, rows, cellSize, mapRect.AnchorCorner);
            }
        }

        /// <summary>
        /// Abilities with an area of a shape and size are the ones the maps follow.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool HasArea(AbilityAttributes ability)
        {
            return ability != null && ability.TargetAreaType != TargetAreaType.None
                && (ability.AreaRadiusMax > Real.Zero || ability.AreaRectangleLengthMax != Vector2.Zero);
        }

        /// <summary>
        /// The influence maps of the commander that owns the entity (or of the entity itself when it
        /// is a commander).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool TryGetCommanderMaps(Entity<Sim> entity, out InfluenceMapComponent<int> maps)
        {
            Entity<Sim> commander = entity.TryGetComponent(out CommanderOwnership<Sim> ownership) ? ownership.CommanderEntity : entity;
            return commander.TryGetComponent(out maps) && maps.BaseDefenseMap.CellCount > 0;
        }

        /// <summary>
        /// The ability's map of the given kind, made over the base defense map's cells the first time.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static InfluenceMap<int> GetAbilityMap(InfluenceMapComponent<int> maps, System.Collections.Generic.Dictionary<AbilityAttributes, InfluenceMap<int>> abilityMaps, AbilityAttributes ability)
        {
            if (!abilityMaps.TryGetValue(ability, out InfluenceMap<int> map))
            {
                InfluenceMap<int> baseDefenseMap = maps.BaseDefenseMap;
                map = new InfluenceMap<int>(new Name(ability.Name ?? "Ability"), baseDefenseMap.Columns, baseDefenseMap.Rows, baseDefenseMap.CellSize, baseDefenseMap.GridRect.AnchorCorner);
                abilityMaps.Add(ability, map);
            }
            return map;
        }

        /// <summary>
        /// Modifies the cells of the ability's area at each point of the target: a circle of its
        /// largest radius, or a rectangle of its largest size turned as the target faces.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ModifyAbilityArea(InfluenceMap<int> map, AbilityAttributes ability, Target<Sim> target, InfluenceMap<int>.CellValueModifier modifier)
        {
            foreach (TargetAreaPoint point in target.TargetArea)
            {
                switch (ability.TargetAreaType)
                {
                    case TargetAreaType.Circular:
                    case TargetAreaType.CircularIgnoreObstacles:
                        map.ModifyValuesInRadius(point.Position, ability.AreaRadiusMax, modifier);
                        break;
                    case TargetAreaType.Rectangular:
                    case TargetAreaType.RectangularIgnoreObstacles:
                        map.ModifyCellValuesInRectangle(point.Position, Vector2.Zero, ability.AreaRectangleLengthMax, point.AngleRadians, modifier);
                        break;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<TeamMap>.Bind(TeamMap service)
        {
            mTeamMap = service;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<TeamMap>.Unbind(TeamMap service)
        {
            mTeamMap = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<RTSGameMap>.Bind(RTSGameMap service)
        {
            mRTSGameMap = service;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<RTSGameMap>.Unbind(RTSGameMap service)
        {
            mRTSGameMap = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static InfluenceMapProcessor()
        {
            sNoOpName = new Name("NoOp");
        }
    }
}
