/*
 * Each tick, computes for every active spreading mover a push away from nearby movers and stores
 * it in its SpreadingComponent as DesiredSpread, with a length of at most one. DoProcess first
 * rebuilds a spatial grid of all movers, which are entities with both position and velocity. It
 * then queries that grid within a spacing circle around each SpreadingComponent entity and keeps
 * neighbors that are other active spreaders. Their inverse-distance-weighted offsets are summed
 * and negated. The grid and both neighbor lists are fields cleared on each use and shared across
 * entities, so the insert pass must finish before the spreading pass.
 */
#region ========================================================================================================================================================================================

using System;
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
        public SpreadingProcessor()
        {
            mSpatialGrid = new SpatialGrid<Entity<Sim>>(kSpatialGridCellRatio, kSpatialCellInitialCapacity);
            mNeighborsScratchpad = new Collection<Entity<Sim>>(kNeighborScratchpadCapacity);
            mCondenserScratchpad = new BBIHashSet<Entity<Sim>>();
            mFilteredNeighborsScratchpad = new Collection<Entity<Sim>>(kNeighborScratchpadCapacity);
            // Method groups are bound to delegates once here, so the per-entity loops do not
            // create a new delegate on every call.
            mApplySpreadingDelegate = ApplySpreading;
            mPopulateSpatialGrid = PopulateSpatialGrid;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess) { }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess) { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            // Checks that the grid's cell capacity coefficient lies between Half and Two before
            // the grid is used this tick.
            ArgCheck.IsInRange(mSpatialGrid.CellCapacityCoefficient, Real.Half, Real.Two, nameof(mSpatialGrid.CellCapacityCoefficient));

            // BusyClearAll runs once per tick, ahead of every insert.
            mSpatialGrid.BusyClearAll();

            // Every mover is inserted before any spreading is computed, so neighbor lookups see
            // all movers regardless of order.
            foreach (var entity in entityProcess.EntitySystem.Query().HasAll<PositionComponent>()) mPopulateSpatialGrid(entity);
            // Each spreader reads only positions and neighbors' IsActive flags and writes only its
            // own DesiredSpread, so the visiting order does not change the results.
            foreach (var entity in entityProcess.EntitySystem.Query().HasAll<SpreadingComponent>()) mApplySpreadingDelegate(entity, consistencyRecord);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PopulateSpatialGrid(Entity<Sim> entity)
        {
            // Entities that have a position but no velocity are never inserted, so they are
            // neither found as neighbors nor pushed away from.
            if (!IsMover(entity)) return;

            var position = PositionComponent.GetPosition2(entity);

            mSpatialGrid.UpsertOccupant(entity, position);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ApplySpreading(Entity<Sim> entity, IConsistencyRecord consistencyRecord)
        {
            // The pattern match binds the component and, in one test, rejects entities that have
            // none, inactive components and non-movers.
            if (!(entity.GetComponent<SpreadingComponent>() is { } spreadingComponent && CanSpread(entity, spreadingComponent))) return;

            var spacingCircle = CreateSpacingCircle(entity);

            // Both lists still hold the previous entity's results, so they are emptied before this
            // query fills them.
            mNeighborsScratchpad.Clear();
            mFilteredNeighborsScratchpad.Clear();

            mSpatialGrid.FindEligibleNeighbors(entity, spacingCircle, mNeighborsScratchpad);

            var neighbors = mNeighborsScratchpad;
            // With no candidates, the spread is reset to zero rather than left at last tick's
            // value. Candidates that are all filtered out also end at zero, through an empty sum.
            if (neighbors.IsEmpty)
            {
                spreadingComponent.DesiredSpread = Vector3.Zero;
                return;
            }

            GetFilteredSpreadingNeighbors(entity, neighbors, mFilteredNeighborsScratchpad);

            var desiredSpread = CalculateDesiredSpread(entity, spacingCircle, mFilteredNeighborsScratchpad);
            // The length is capped at one. For example, a sum of (3,4,0) becomes (0.6,0.8,0).
            spreadingComponent.DesiredSpread = desiredSpread.ClampMagnitude(Real.One);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool CanSpread(Entity<Sim> entity, SpreadingComponent spreadingComponent)
        {
            if (!spreadingComponent.IsActive) return false;

            if (!IsMover(entity)) return false;

            return true;
        }

        // This version has no motion type: an entity with a position and a velocity moves.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsMover(Entity<Sim> entity)
        {
            return entity.HasComponent<PositionComponent>() && entity.HasComponent<VelocityComponent>();
        }

        /// <summary>
        /// Each neighbor at offset d adds d·R/|d|², a vector of length R/|d| pointing at it, so
        /// closer neighbors weigh more. The total is negated so it points away. For example, with R
        /// = 10, a neighbor 5 units along x adds (2,0,0), giving (-2,0,0).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Vector3 CalculateDesiredSpread(Entity<Sim> entity, Circle spacingCircle, Collection<Entity<Sim>> neighbors)
        {
            Debug.Assert(IsMover(entity));

            var desiredSpread = Vector3.Zero;
            var position = PositionComponent.GetPosition3(entity);

            for (int iNeighbor = 0, cNeighbors = neighbors.Count; iNeighbor < cNeighbors; iNeighbor++)
            {
                var neighbor = neighbors[iNeighbor];
                Debug.Assert(IsMover(neighbor));

                var difference = PositionComponent.GetPosition3(neighbor) - position;
                // A neighbor at the very same position is skipped, since dividing by its zero
                // squared distance is not possible.
                if (difference.SqrMagnitude == Real.Zero) continue;

                desiredSpread += difference * (spacingCircle.Radius / difference.SqrMagnitude);
            }

            var inverted = -desiredSpread;

            return inverted;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Circle CreateSpacingCircle(Entity<Sim> entity)
        {
            // This version's entities carry no bounding rect, visual radius or spreading
            // attributes, so the spacing radius is the default spreadingRadius of 10.
            var computedSpacingRadius = Real.Ten;

            var spacingCircle = new Circle(PositionComponent.GetPosition2(entity), computedSpacingRadius);

            return spacingCircle;
        }

        /// <summary>
        /// Appends to the given list without clearing it, so the caller must clear it first, as
        /// ApplySpreading does. It drops the entity itself and any neighbor without an active
        /// SpreadingComponent.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GetFilteredSpreadingNeighbors(Entity<Sim> entity, Collection<Entity<Sim>> neighbors, Collection<Entity<Sim>> filteredNeighborsScratchpad)
        {
            Debug.Assert(IsMover(entity));

            for (int iNeighbor = 0, cNeighbors = neighbors.Count; iNeighbor < cNeighbors; iNeighbor++)
            {
                var neighbor = neighbors[iNeighbor];
                Debug.Assert(IsMover(neighbor));

                if (neighbor == entity) continue;
                if (neighbor.GetComponent<SpreadingComponent>() is not { } neighborSpreadingComponent || !neighborSpreadingComponent.IsActive) continue;

                filteredNeighborsScratchpad.Add(neighbor);
            }
        }
    }

    /// <summary>
    /// Pooled per-entity state. SpreadingProcessor writes DesiredSpread and reads IsActive on both
    /// the entity and its neighbors.
    /// </summary>
    [RegisterPooledComponent(instanceCapacityHint:5000)]
    public sealed class SpreadingComponent : PooledComponentBase<Sim, SpreadingComponent>
    {
        public Vector3 DesiredSpread = Vector3.Zero;

        // Only active components are written and pushed away from.
        public bool IsActive = true;

        /// <summary>
        /// Restores the initializer values, so a reused component starts like a new one: zero
        /// spread and active.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            DesiredSpread = Vector3.Zero;
            IsActive = true;
        }

        /// <summary>
        /// Returns a constant zero, so neither DesiredSpread nor IsActive affects the checksum.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetChecksum() => 0;
    }
}
