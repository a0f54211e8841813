using Q64 = Carbon.Core.Numerics.Q64;
using System;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Grid;
using Carbon.Core.Map;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pathfinding;
using Carbon.Core.Services;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// Puts movers that stand where their kind cannot (in a blocked cell or off the map) back on
    /// the nearest cell they can stand on.
    /// </summary>
    public sealed class RTSBehaviorProcessor : SimProcessorBase, IUse<RTSGameMap>
    {
        private static readonly Name sStuckEntityResolutionLabel;

        private readonly Action<Entity<Sim>, IConsistencyRecord> mResolveStuckEntities;
        private readonly Action<Entity<Sim>> mProcessInRangeCollisionDelegate;

        private readonly Collection<Entity<Sim>> mMovers = new Collection<Entity<Sim>>();
        private RTSGameMap mGameMap;
        private IEventBroadcaster mEventBroadcaster;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public RTSBehaviorProcessor()
            : base(SimProfilerCategory.Movement, nameof(RTSBehaviorProcessor))
        {
            mResolveStuckEntities = ResolveStuckEntities;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            mEventBroadcaster = entityProcess;
        }

        /// <summary>
        /// Only movers are checked for being stuck; structures do not move.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            if (mGameMap?.Pathability == null)
                return;

            mMovers.Clear();
            foreach (var entity in entityProcess.EntitySystem.Query().HasAll<MovementStateComponent>())
                mMovers.Add(entity);

            for (int i = 0; i < mMovers.Count; ++i)
                mResolveStuckEntities(mMovers[i], consistencyRecord);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ResolveStuckEntities(Entity<Sim> entity, IConsistencyRecord consistencyRecord)
        {
            if (!entity.HasComponent<PositionComponent>())
                return;

            // The position the entity moved to is tested; if it is walkable the entity is not stuck
            // and nothing is changed.
            Q64.Vector3 candidatePosition = PositionComponent.GetPosition3(entity);
            PathfindingGridLayer pathfindingGridLayer = PathfindingSimHelper.GetPathfindingGridLayer(entity, mGameMap);
            if (!pathfindingGridLayer.IsBlocked(mGameMap.GridRect.GetCellID(candidatePosition.XZ)))
                return;

            // Logs the resolution to the consistency record before the entity is moved, so the
            // record shows every forced move.
            consistencyRecord.AddElement(sStuckEntityResolutionLabel, entity.GetChecksum());

            Q64.Vector3 positionResolution = new Q64.Vector3(
                PathfindingSimHelper.GetClosestValidMoveTargetLocation(candidatePosition.XZ, VGPathFinder.GetPathfindingRadius(entity), pathfindingGridLayer, mGameMap.GridRect) - candidatePosition.XZ,
                Real.Zero);

            PositionComponent positionComponent = entity.GetComponent<PositionComponent>();
            // Only the horizontal part moves the entity; its height is set again by the height
            // processor when it next moves.
            positionComponent.PreviousPosition3 = positionComponent.Position3;
            positionComponent.Position3 += positionResolution;
            mEventBroadcaster.BroadcastEvent(PositionChangedEvent.GetEvent(entity, positionComponent.Position3));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessInRangeCollision(Entity<Sim> entity)
        {
            // The entity is skipped if it cannot maneuver, is dead, or is standing.
            if (!entity.HasComponent<MovementStateComponent>())
                return;
            if (!entity.IsAlive)
                return;


            MovementStateComponent entityManeuver = entity.GetComponent<MovementStateComponent>();
            if (entityManeuver.CurrentState is IdleMovementState)
                return;

            RTSCollisionMessageComponent.Reserve();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<RTSGameMap>.Bind(RTSGameMap service)
        {
            mGameMap = service;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<RTSGameMap>.Unbind(RTSGameMap service)
        {
            mGameMap = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static RTSBehaviorProcessor()
        {
            sStuckEntityResolutionLabel = new Name("Stuck Entity Resolution");
        }
    }
}
