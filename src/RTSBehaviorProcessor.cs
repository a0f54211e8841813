using Q64 = Carbon.Core.Numerics.Q64;
using System;
using System.Runtime.CompilerServices;
using Carbon.Audio;
using Carbon.ColonySim;
using Carbon.Common.Numerics;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Grid;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Systems;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class RTSBehaviorProcessor : SimProcessorBase
    {
        private static readonly Name sStuckEntityResolutionLabel;

        private readonly Action<Entity<Sim>, IConsistencyRecord> mResolveStuckEntities;
        private readonly Action<Entity<Sim>> mProcessInRangeCollisionDelegate;

        /// <summary>
        /// Structures are skipped; only non-structure entities are checked for being stuck.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            if (entityProcess.Entity.Access.UserData.IsStructure == 0)
                this.ResolveStuckEntities(entityProcess.Entity, consistencyRecord);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ResolveStuckEntities(Entity<Sim> entity, IConsistencyRecord consistencyRecord)
        {
            // The position for the next tick is tested; if it is walkable the entity is not stuck
            // and nothing is changed.
            Q64.Vector3 candidatePosition = entity.GetRequiredComponent<PhysicsComponent>().Acceleration.Velocity.TickPosition;
            if (GameWorld.Instance.LiveMap.PathfindingGridLayer.IsWalkable(candidatePosition))
                return;

            // Logs the resolution to the consistency record before the entity is moved, so the
            // record shows every forced move.
            consistencyRecord.AppendEntry(in sStuckEntityResolutionLabel, entity);

            Q64.Vector3 positionResolution = GameplayUtility.ResolveEntityPositionStackingWithTerrainLineCheck(entity);
            // The offset is applied to the move target even for entities without a position
            // component.
            entity.Access.UserData.TargetMoveOffset += positionResolution;
            if (!entity.HasComponent<EntityPositionComponent>())
                return;

            EntityPositionComponent positionComponent = entity.GetComponent<EntityPositionComponent>();
            positionComponent.Position += positionResolution.XAxisVectorHorizontal;
            // Height is recomputed after the horizontal shift so the unit sits on the terrain at
            // its new spot.
            positionComponent.Position.Y = positionComponent.CalculateHeight(entity);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessInRangeCollision(Entity<Sim> entity)
        {
            // The entity is skipped if it cannot maneuver, has no yield flags, is dead, or is
            // attacking while standing.
            if (!entity.HasComponent<IEntityManeuverComponent<Sim>>())
                return;
            if (entity.Access.UserData.YieldFlags == ListYieldFlags.Unspecified)
                return;
            if (entity.Flags.Is(EntityFlags.Dead))
                return;


            IEntityManeuverComponent<Sim> entityManeuver = entity.GetComponent<IEntityManeuverComponent<Sim>>();
            if (entityManeuver.ManeuverMode == UnitManeuver.StandingAttack)
                return;

            RTSCollisionMessageComponent.Reserve();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static RTSBehaviorProcessor()
        {
            sStuckEntityResolutionLabel = "Stuck Entity Resolution";
        }
    }
}
