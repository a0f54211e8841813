/*
 * Pooled external event reporting a change to an entity's place on the anchor grid layer. It
 * carries the anchor entity, the reference cell, the foundation Grid2 and the GridLayerAction to
 * apply. GetEvent fills all four from the pool, Clone copies all four to a new instance, and
 * OnEventReleased resets them.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Grid;
using Carbon.Core.Entities;
using Carbon.Core.IO.Streams;
using Carbon.Core.Pooling;

namespace Carbon.Simulation
{
    /// <summary>
    /// An event triggered when an entity is anchored to the grid
    /// </summary>
    public sealed class SyncAnchorGridLayerEvent : ExternalEvent<SyncAnchorGridLayerEvent>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        static SyncAnchorGridLayerEvent()
        {
            // Same pool hints as SyncAnchorGridComponentEvent: same-thread ownership is asserted,
            // preallocation and cap are high-frequency, and the pool only grows.
            DefaultObjectPoolingHint = ObjectPoolingHint.UsePoolingWithSameThreadOwnerAssertion;
            DefaultObjectPreallocationCount = DefaultObjectPreallocationCountHint.HighFrequency;
            DefaultMaximumPoolObjectsHint = MaximumPoolObjectsHint.HighFrequency;
            DefaultEnableObjectPoolAutoSizingHint = EnableObjectPoolAutoSizingHint.AutoScaleUpOnly;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override SyncAnchorGridLayerEvent Clone()
        {
            var syncAnchorGridLayerEvent = base.Clone();
            // All four properties are copied. One added to the event and left out here would not
            // reach the copy.
            syncAnchorGridLayerEvent.AnchorEntity = AnchorEntity;
            syncAnchorGridLayerEvent.AnchorReferenceCellID = AnchorReferenceCellID;
            syncAnchorGridLayerEvent.AnchorFoundation = AnchorFoundation;
            syncAnchorGridLayerEvent.Action = Action;

            return syncAnchorGridLayerEvent;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SyncAnchorGridLayerEvent GetEvent(Entity<Sim> anchorEntity, GridCellID anchorReferenceCellID, Grid2 anchorFoundation, GridLayerAction action)
        {
            var syncAnchorGridLayerEvent = GetPooledObject();
            syncAnchorGridLayerEvent.AnchorEntity = anchorEntity;
            // The reference cell is stored as given; nothing here checks it against the
            // foundation.
            syncAnchorGridLayerEvent.AnchorReferenceCellID = anchorReferenceCellID;
            syncAnchorGridLayerEvent.AnchorFoundation = anchorFoundation;
            syncAnchorGridLayerEvent.Action = action;

            return syncAnchorGridLayerEvent;
        }

        /// <summary>
        /// Action resets to Remove, not to the enum default, so a pooled instance never carries the
        /// last action it was used with.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            // The entity is cleared, and the cell ID and foundation go back to their defaults.
            AnchorEntity = null;
            AnchorReferenceCellID = default;
            AnchorFoundation = default;
            Action = GridLayerAction.Remove;
        }

        public Entity<Sim> AnchorEntity { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        public GridCellID AnchorReferenceCellID { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        public Grid2 AnchorFoundation { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        /// <summary>
        /// The operation to perform on the layer; a released instance reads Remove here.
        /// </summary>
        public GridLayerAction Action { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
    }
}
