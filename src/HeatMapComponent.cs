/*
 * Keeps the state of one heat map in a pooled component. A static Reserve call takes an instance
 * from the pool and lays two influence maps over the same grid. OnPoolObjectReleased empties that
 * instance again so the pool can hand it out later. Both map objects are built once, in the
 * constructor, and are reused for as long as the instance lives. HeatMapEntities is a sorted
 * collection keyed by heat map attributes, and its Release only clears it.
 */
using System;
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Grid;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pooling;

namespace Carbon.Simulation
{
    public class HeatMapComponentBase<TEntity, TComponent> : PooledComponentBase<TEntity, TComponent>
        where TComponent : HeatMapComponentBase<TEntity, TComponent>, new()
        where TEntity : EntityType
    {
        public Type HeatMapID;
        public HeatMapAttributesBase Attributes;

        // Heatmap States
        public Real TimeSinceLastDecrease;
        public InfluenceMap<Real> InfluenceMap;
        public InfluenceMap<Real> InterpolatedInfluenceMap;

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected static TComponent Reserve(Name name, Type ID, GridRect gridRect, HeatMapAttributesBase baseAttributes)
        {
            var reserved = Reserve();

            reserved.HeatMapID = ID;
            reserved.Attributes = baseAttributes;
            // Both maps get the same name, size, cell size and anchor, so a cell ID means the same
            // place in either map.
            reserved.InfluenceMap.Initialise(name, gridRect.Columns, gridRect.Rows, baseAttributes.CellSize, gridRect.AnchorCorner);
            reserved.InterpolatedInfluenceMap.Initialise(name, gridRect.Columns, gridRect.Rows, baseAttributes.CellSize, gridRect.AnchorCorner);
            // This seed is set only after Initialise, because Initialise clears every cell. Only
            // the grid's minimum cell gets the value, in both maps.
            reserved.InfluenceMap.SetValue(gridRect.MinCellID, Inverse.Sixteen);
            reserved.InterpolatedInfluenceMap.SetValue(gridRect.MinCellID, Inverse.Sixteen);
            reserved.TimeSinceLastDecrease = 0;

            return reserved;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            HeatMapID = null;
            Attributes = null;
            TimeSinceLastDecrease = Real.Zero;
            // The maps are cleared rather than replaced, so the instances made in the constructor
            // stay with the component across pool cycles.
            InfluenceMap.Clear();
            InterpolatedInfluenceMap.Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public HeatMapComponentBase()
        {
            InfluenceMap = new InfluenceMap<Real>();
            InterpolatedInfluenceMap = new InfluenceMap<Real>();
        }
    }

    /// <summary>
    ///     Sortable collection of heatmap entities
    /// </summary>
    public sealed class HeatMapEntities<TEntity>
        : SortedCollection<HeatMapAttributesBase, Entity<TEntity>>
        , IReleasable
        where TEntity : EntityType
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Release()
        {
            Clear();
        }
    }
}
