/*
 * A pooled external event describing a change to grid blocking data. It holds the entity that made
 * the change, a from cell and a to cell, a sparse per-cell int property with the updated data, and
 * a construction layer. Unlike the other events here, its fields are public and writable. GetEvent
 * fills all five fields, and Clone always throws. Release nulls only the two reference fields, so
 * the cells and layer keep their old values until the next GetEvent.
 */
#region ========================================================================================================================================================================================

using System;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Grid;
using Carbon.Simulation.Data;

#endregion ========================================================================================================================================================================================

namespace Carbon.Simulation
{
    public sealed class UnbuildableModifiedEvent : ExternalEvent<UnbuildableModifiedEvent>
    {
        public Entity<Sim> ModifierEntity;
        public GridCellID FromCell;
        public GridCellID ToCell;
        public Grid2SparseProperty<int> UpdatedBlockingData;
        public ConstructionLayer Layer;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override UnbuildableModifiedEvent Clone() => throw new InvalidOperationException();

        /// <summary>
        /// The updatedCellStates argument is stored as UpdatedBlockingData. The argument order puts
        /// the data before the cells, unlike the field order.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static UnbuildableModifiedEvent GetEvent(Entity<Sim> modifierEntity, Grid2SparseProperty<int> updatedCellStates, GridCellID fromCell, GridCellID toCell, ConstructionLayer layer)
        {
            var unbuildableModifiedEvent = BasePoolManager<UnbuildableModifiedEvent>.Pool.Reserve();

            unbuildableModifiedEvent.ModifierEntity = modifierEntity;
            unbuildableModifiedEvent.FromCell = fromCell;
            unbuildableModifiedEvent.ToCell = toCell;
            unbuildableModifiedEvent.UpdatedBlockingData = updatedCellStates;
            unbuildableModifiedEvent.Layer = layer;
            return unbuildableModifiedEvent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            // Only the entity and the grid property are cleared, so an idle pooled instance does
            // not keep them referenced.
            ModifierEntity = null;
            UpdatedBlockingData = null;
        }
    }
}
