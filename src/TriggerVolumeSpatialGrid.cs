/*
 * Spatial index of trigger volume owners for TriggerVolumeProcessor. Owners are stored by position
 * only. Each add or update also raises a running maximum radius, and Query searches that far
 * around a point so that owners whose volumes could reach it are returned. Cell width is a tenth
 * of the map's larger extent, never under one.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Grid;
using Carbon.Core.Numerics.Q64;
using static System.Runtime.CompilerServices.MethodImplOptions;

namespace Carbon.Simulation {
    public sealed class TriggerVolumeSpatialGrid : SpatialGrid<Entity<Sim>> {
        static readonly Real sCellSizePercentage;

        const int kCellInitialCapacity = 20;

        /// <summary>
        /// The largest radius any owner was indexed with; queries reach this far, so no volume is
        /// missed.
        /// </summary>
        Real mLargestRadius;

        [MethodImpl(AggressiveInlining)]
        TriggerVolumeSpatialGrid(Real cellSizePercentage, int cellInitialCapacity, GridRect gridRect)
            : base(Real.One, cellInitialCapacity) {
            // Example: extents 200 and 150 give a width of 200 and cells of 20; a null or empty
            // rect gives cells of 1.
            var gridWidth = gridRect == null || gridRect.IsEmpty ? Real.One : Real.Max(gridRect.RightExtent, gridRect.TopExtent);
            CellWidth = Real.Max(Real.One, gridWidth * cellSizePercentage);
        }

        [MethodImpl(AggressiveInlining)]
        public static TriggerVolumeSpatialGrid Create(GridRect gridRect) => new TriggerVolumeSpatialGrid(sCellSizePercentage, kCellInitialCapacity, gridRect);

        [MethodImpl(AggressiveInlining)]
        public Rect UpdateTriggerVolumeEntity(Entity<Sim> entity, Rect oldRect, Vector2 position, Real radius) {
            // The footprint is built from the radius around the owner's position.
            var newSize = new Vector2(radius * 2, radius * 2);
            // This value only grows: removing an owner or shrinking its volumes leaves it
            // unchanged, so later queries keep reaching at least as far as any radius ever
            // indexed.
            mLargestRadius = Real.Max(mLargestRadius, radius);
            UpsertOccupant(entity, position);
            // Example: radius 8 gives a 16 by 16 rect built at the position, which the processor
            // stores on the owner's component.
            return new Rect(position, newSize);
        }

        [MethodImpl(AggressiveInlining)]
        public Rect AddTriggerVolumeEntity(Entity<Sim> triggerVolumeEntity, Vector2 position, Real radius) {
            var newSize = new Vector2(radius * 2, radius * 2);
            mLargestRadius = Real.Max(mLargestRadius, radius);
            UpsertOccupant(triggerVolumeEntity, position);
            return new Rect(position, newSize);
        }

        [MethodImpl(AggressiveInlining)]
        public void RemoveTriggerVolumeEntity(Entity<Sim> triggerVolumeEntity, Rect triggerVolumeRect) {
            // Removal goes by entity alone; the rect argument is not read.
            RemoveEntity(triggerVolumeEntity);
        }

        /// <summary>
        /// The owners whose volumes may reach the position.
        /// </summary>
        [MethodImpl(AggressiveInlining)]
        public void Query(Vector2 position, Collection<Entity<Sim>> results) => Query(results, position, mLargestRadius);

        [MethodImpl(AggressiveInlining)]
        static TriggerVolumeSpatialGrid() {
            sCellSizePercentage = Real.One / 10;
        }
    }
}
