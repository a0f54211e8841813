namespace Carbon.Simulation
{
    using Carbon.Simulation.Data;
    using Carbon.Core;
    using Carbon.Core.Collections;
    using Carbon.Core.Entities;
    using Carbon.Core.Processes;
    using System;
    using System.Runtime.CompilerServices;
    using Carbon.Core.Numerics;
    using Carbon.Core.Numerics.Q64;
    using Carbon.Core.Services;

    /// <summary>
    /// Each tick, checks displaced entities against other entities and walls, then against terrain,
    /// and fires the matching displacement triggers.
    /// </summary>
    public class DisplacementCollisionProcessor : SimProcessorBase, IUse<GameAttributes>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            // Both passes run through the parallel helper, so this processor requires the
            // multithreaded process.
            D.Assert(entityProcess.IsMultiThreaded);

            var entityTraverser = entityProcess.CreateEntityTraverser(consistencyRecord);

            entityTraverser.ForEachRelevantEntity
            (
                DisplacementComponent.ComponentID,
                entityTraverser.ParallelForEachHelper(mProcessEntityCollisionsDelegate)
            );

            // The terrain pass runs only after every entity collision pass has finished.
            entityTraverser.ForEachRelevantEntity
            (
                DisplacementComponent.ComponentID,
                entityTraverser.ParallelForEachHelper(mProcessMapCollisionsDelegate)
            );
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessEntityCollisions(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            var podType = entity.SimContext.Interface.PropFinderAttributes.PodType;

            var displacement = entity.GetComponent(DisplacementComponent.ComponentID) as DisplacementComponent;

            if(null == displacement)
            {
                return;
            }

            // The pooled query list is returned at the end of this method. An early return added
            // after this line would leak it.
            var overlappingCandidates = entityProcess.SpatialGrid.GridQueryPool.Reserve();

            entityProcess.SpatialGrid.CullForOverlappingPoints
            (
                podType,
                entity.Components.Transform2D.Position2D,
                entity,
                overlappingCandidates
            );

            var podExtents = entity.SimContext.Interface.PropFinderAttributes.SizeInUnitsForFinding;
            var podArea = new Circle(entity.Components.Transform2D.Position2D, podExtents.X, podExtents.Y);

            var gridIntersector = entityProcess.SpatialGrid.GridIntersectorPool.Reserve();

            // The filter skips entities already listed in HitEntities. This code only reads that
            // list and never adds to it.
            gridIntersector.ForPod
            (
                podType,
                (collidingWithEntity) => !displacement.HitEntities.Contains(Entity<Sim>.FromID(collidingWithEntity.EntityID)),
                podArea,
                overlappingCandidates,
                entityProcess.Entities,
                (collidingWithEntity) =>
                {
                    // A wall fires only the CollideWithWall trigger and no hit event. Without
                    // mWallTag bound, the result depends on HasTag given a null tag.
                    if(EntityIsWall(collidingWithEntity, mWallTag))
                    {
                        DisplacementHelpers.TriggerEventResponse
                        (
                            displacement.EventTriggers,
                            DisplacementTriggerEventID.CollideWithWall,
                            entity,
                            displacement.Creator,
                            displacement.PrincipalTarget,
                            displacement.Accessory,
                            entity.Broadcaster
                        );

                        return;
                    }

                    var displacementHitEvent = DisplacementHitEvent.GetEvent(displacement.Creator, entity, Entity<Sim>.FromID(collidingWithEntity.EntityID));
                    entity.Broadcaster.BroadcastEvent(displacementHitEvent);
                }
            );

            gridIntersector.Release();
            entityProcess.SpatialGrid.GridQueryPool.Release(ref overlappingCandidates);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessMapCollisions(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            var displacement = entity.GetComponent(DisplacementComponent.ComponentID) as DisplacementComponent;

            if(null == displacement)
            {
                return;
            }

            var entityZ = entity.Components.Transform3D.Position.Z;

            var terrainGrid = entityProcess.MapInfo.TerrainGridPool.Reserve();
            // Elevation above the height field is the fallback. When terrain can be queried, the
            // precise height replaces it.
            var elevation = entityZ - terrainGrid.HeightFieldElevation(entity.Components.Transform2D.Position2D);
            var normal = Vector3.Zero;

            if(terrainGrid.TryQueryTerrain(entity.Components.Transform3D.Position))
            {
                elevation = entityZ - terrainGrid.QueryHeightAndNormal(entity.Components.Transform3D.Position, out normal);
            }

            entityProcess.MapInfo.TerrainGridPool.Release(ref terrainGrid);

            // The tolerance is 1/1024, about 0.00098 units. An entity up to that high above the
            // ground counts as touching it.
            var ElevationGlueTolerance = (Real)(1.0 / 1024.0);

            // Only height above the ground beyond the tolerance fires
            // CollideWithProhibitiveTerrain. An entity below the surface never does.
            if(elevation > ElevationGlueTolerance)
            {
                DisplacementHelpers.TriggerEventResponse
                (
                    displacement.EventTriggers,
                    DisplacementTriggerEventID.CollideWithProhibitiveTerrain,
                    entity,
                    displacement.Creator,
                    displacement.PrincipalTarget,
                    displacement.Accessory,
                    entity.Broadcaster
                );
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool EntityIsWall(Entity<Sim> collidingWith, Tag wallTag)
        {
            return collidingWith.SimContext.HasTag(wallTag);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<GameAttributes>.Bind(GameAttributes service)
        {
            // The result of TryGetTag is ignored, so mWallTag stays null when no "Wall" tag
            // exists.
            service.TryGetTag(new Name("Wall"), out mWallTag);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<GameAttributes>.Unbind(GameAttributes service) { }

        private Tag mWallTag = null;

        private ActionProviderBase mDisplacementStatusActionProvider;

        private readonly Action<Entity<Sim>, EntityProcess<Sim, SimCreationPayload>> mProcessEntityCollisionsDelegate;
        private readonly Action<Entity<Sim>, EntityProcess<Sim, SimCreationPayload>> mProcessMapCollisionsDelegate;
    }

}
