#region ========================================================================================================================================================================================

using System.Diagnostics;
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Models;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Numerics.Q64.Geometry;
using Carbon.Simulation.Data;

#endregion ========================================================================================================================================================================================

namespace Carbon.Simulation
{
    /// <summary>
    /// Builds a spatial grid of moving entities each tick and writes a separation push into each
    /// active SpreadingComponent.
    /// </summary>
    [RegisterType(runsDuringFastForward:true, supportsHeroSelection:false, needsBroadcastNotifications:false)]
    public sealed class SpreadingProcessor:SimProcessorBase
    {
        private const int kNeighborScratchpadCapacity = 500;
        private const int kSpatialCellInitialCapacity = 100;
        private static readonly Name sSpreadingLabel = (Name)"SpreadingComponent"; 
        private static readonly Real kSpatialGridCellRatio = Real.Two;

        private readonly SpatialGrid<Entity<Sim>> mSpatialGrid;
        private readonly Collection<Entity<Sim>> mNeighborsScratchpad;
        private readonly BBIHashSet<Entity<Sim>> mCondenserScratchpad;
        private readonly Collection<Entity<Sim>> mFilteredNeighborsScratchpad;
        private readonly Action<Entity<Sim>, IConsistencyRecord> mApplySpreadingDelegate;
        private readonly Action<Entity<Sim>> mPopulateSpatialGrid;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess) { }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess) { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            // Cell capacity coefficient must stay within [0.5, 2].
            ArgCheck.IsInRange(mSpatialGrid.CellCapacityCoefficient, Real.Half, Real.Two, nameof(mSpatialGrid.CellCapacityCoefficient));

            // The grid is rebuilt from scratch every tick, so positions from the previous tick
            // never leak in.
            mSpatialGrid.BusyClearAll();

            // Every tribe is inserted before any spreading is computed, so neighbor lookups see
            // all movers regardless of tribe order.
            foreach (var tribeCollection in entityProcess.EntityCollectionManager.TribeCollections) tribeCollection.Enumerate(mPopulateSpatialGrid, EnumerationRules.kSkipPrefabs);
            foreach (var tribeCollection in entityProcess.EntityCollectionManager.TribeCollections) tribeCollection.Enumerate(mApplySpreadingDelegate, EnumerationRules.kSkipPrefabs, consistencyRecord);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PopulateSpatialGrid(Entity<Sim> entity)
        {
            // Static or motionless entities never enter the grid and so never push others.
            if (!(entity.ReadComponentRef<MotionComponent>() is { } motionComponent && motionComponent.Type != MotionType.Static)) return;
            
            var boundingRect = entity.GetBoundingRect();
            var worldRect = boundingRect.ToWorldRect();
            var position = motionComponent.Position.xy;

            mSpatialGrid.UpsertOccupant(entity, position, worldRect);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ApplySpreading(Entity<Sim> entity, IConsistencyRecord consistencyRecord)
        {
            if (!(entity.ReadComponentRef<SpreadingComponent>() is { } spreadingComponent && CanSpread(entity, spreadingComponent))) return;

            var spacingCircle = CreateSpacingCircle(entity);

            // Scratch collections are shared across entities and must be cleared per entity.
            mNeighborsScratchpad.Clear();
            mFilteredNeighborsScratchpad.Clear();

            mSpatialGrid.FindEligibleNeighbors(entity, spacingCircle, mNeighborsScratchpad);

            var neighbors = mNeighborsScratchpad;
            // With no neighbor the push is reset, so a stale push from a previous tick does not
            // linger.
            if (neighbors.IsEmpty)
            {
                spreadingComponent.DesiredSpread = Vector3.Zero;
                return;
            }

            GetFilteredSpreadingNeighbors(entity, neighbors, mFilteredNeighborsScratchpad);

            var desiredSpread = CalculateDesiredSpread(entity, spacingCircle, mFilteredNeighborsScratchpad);
            // Magnitude is capped at 1, so the push is a direction with a falloff, not raw
            // distance.
            spreadingComponent.DesiredSpread = desiredSpread.ClampMagnitude(Real.One);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool CanSpread(Entity<Sim> entity, SpreadingComponent spreadingComponent)
        {
            if (!spreadingComponent.IsActive) return false;

            if (!(entity.ReadComponentRef<MotionComponent>() is { } motionComponent && motionComponent.Type != MotionType.Static)) return false;

            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Vector3 CalculateDesiredSpread(Entity<Sim> entity, Circle spacingCircle, Collection<Entity<Sim>> neighbors)
        {
            var motionComponent = entity.ReadComponentRef<MotionComponent>();
            Debug.Assert(motionComponent != null && motionComponent.Type != MotionType.Static);

            var desiredSpread = Vector3.Zero;
            var position = motionComponent.Position;

            for (int iNeighbor = 0, cNeighbors = neighbors.Count; iNeighbor < cNeighbors; iNeighbor++)
            {
                var neighbor = neighbors[iNeighbor];
                Debug.Assert(neighbor.ReadComponentRef<MotionComponent>() is { } neighborMotionComponent && neighborMotionComponent.Type != MotionType.Static);

                var difference = neighbor.ReadComponentRef<MotionComponent>()!.Position - position;
                // Coincident neighbors add nothing and cannot give a direction.
                if (difference.SqrMagnitude == Real.Zero) continue;

                desiredSpread += difference;
            }

            var inverted = -desiredSpread;

            return inverted;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Circle CreateSpacingCircle(Entity<Sim> entity)
        {
            var motionComponent = entity.ReadComponentRef<MotionComponent>()!;
            var referencedVisualComponent = entity.ReadComponentRef<ReferencedVisualComponent>()!;

            var spreadingRadius = entity.TryGetBlueprintAttributeElement("SpreadingComponent", out var spreadingComponent)
                                      ? spreadingComponent.GetAttributeValueOrDefault("spreadingRadius", Real.Ten)
                                      : Real.Ten;

            // Spacing radius is bounding-rect radius plus visual radius plus spreadingRadius,
            // which defaults to 10. Example: 2 + 1 + 10 = 13.
            var bestRadius = (Real)entity.GetBoundingRect().ToWorldRect().Radius;
            var computedSpacingRadius = bestRadius + referencedVisualComponent.Radius + spreadingRadius;

            var spacingCircle = new Circle(motionComponent.Position.xy, computedSpacingRadius);

            return spacingCircle;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GetFilteredSpreadingNeighbors(Entity<Sim> entity, Collection<Entity<Sim>> neighbors, Collection<Entity<Sim>> filteredNeighborsScratchpad)
        {
            Debug.Assert(entity.ReadComponentRef<MotionComponent>() is { } motionComponent && motionComponent.Type != MotionType.Static);

            for (int iNeighbor = 0, cNeighbors = neighbors.Count; iNeighbor < cNeighbors; iNeighbor++)
            {
                var neighbor = neighbors[iNeighbor];
                Debug.Assert(neighbor.ReadComponentRef<MotionComponent>() is { } neighborMotionComponent && neighborMotionComponent.Type != MotionType.Static);

                // The grid query can return the entity itself.
                if (neighbor == entity) continue;
                // Only neighbors that spread too are counted, so inactive units are not pushed
                // away from.
                if (neighbor.ReadComponentRef<SpreadingComponent>() is not { } neighborSpreadingComponent || !neighborSpreadingComponent.IsActive) continue;

                filteredNeighborsScratchpad.Add(neighbor);
            }
        }
    }

    [RegisterPooledComponent(instanceCapacityHint:5000)]
    public sealed class SpreadingComponent : PooledComponentBase<Sim, SpreadingComponent>
    {
        /// <summary>
        /// Written each tick by SpreadingProcessor, with magnitude at most 1.
        /// </summary>
        public Vector3 DesiredSpread = Vector3.Zero;

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            // Pooled instances are reused, so the push is zeroed to keep a new owner from
            // inheriting it.
            DesiredSpread = Vector3.Zero;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetChecksum() => 0;
    }
}
