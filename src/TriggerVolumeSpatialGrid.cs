using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Compute.Executor;
using Carbon.Core.Entities;
using Carbon.Core.Grid;
using Carbon.Core.Numerics.Q64;
using static System.Runtime.CompilerServices.MethodImplOptions;

namespace Carbon.Simulation {
    /// <summary>
    /// Spatial grid of entities that own trigger volumes. Each entry covers a square footprint
    /// sized from the volume radius, so queries return candidates that still need an exact distance
    /// test.
    /// </summary>
    public sealed class TriggerVolumeSpatialGrid : SpatialGrid<Entity<Sim>> {
        static readonly Real sCellSizePercentage;

        const int kCellInitialCapacity = 20;

        [MethodImpl(AggressiveInlining)]
        public static TriggerVolumeSpatialGrid Create(GridRect gridRect) => Create(sCellSizePercentage, kCellInitialCapacity, gridRect);

        [MethodImpl(AggressiveInlining)]
        public Rect UpdateTriggerVolumeEntity(Entity<Sim> entity, Rect oldRect, Real radius) {
            // The footprint is built from the radius, with a unit third component.
            var newSize = new Vector3(radius, Real.One);
            // The returned rect must be stored and passed back on the next update or removal,
            // because the grid locates the old entry by it.
            return UpdateSpatialEntity(entity, oldRect, newSize);
        }

        [MethodImpl(AggressiveInlining)]
        public Rect AddTriggerVolumeEntity(Entity<Sim> triggerVolumeEntity, Real radius) {
            var newSize = new Vector3(radius, Real.One);
            return AddSpatialEntity(triggerVolumeEntity, newSize);
        }

        [MethodImpl(AggressiveInlining)]
        public void RemoveTriggerVolumeEntity(Entity<Sim> triggerVolumeEntity, Rect triggerVolumeRect) {
            // The rect must be the one last returned for this entity, or the entry is not found in
            // the cells it occupies.
            RemoveEntity(triggerVolumeEntity, triggerVolumeRect);
        }

        [MethodImpl(AggressiveInlining)]
        static TriggerVolumeSpatialGrid() {
            // Cell size is a fraction of the grid rect, stored as a fixed-point constant so the
            // simulation stays deterministic.
            sCellSizePercentage = new Real(true, 0L, 0, 1, 0, 0, 1, 0);
        }
    }
}
