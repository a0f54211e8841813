using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Grid;
using Carbon.Core.Numerics.Q64;
using Carbon.Scripting.Lua;

namespace Carbon.Simulation
{
    //--------------------------------------------------------------------------
    //-- SightSpatialGrid                                                     --
    //--------------------------------------------------------------------------
    /// <summary>
    /// A spatial grid wrapper that is tailored to allow observers to query for entities they have
    /// sight over.
    /// </summary>
    public sealed partial class SightSpatialGrid<TEntity> : SpatialGrid<Entity<TEntity>> where TEntity : EntityType
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SightSpatialGrid<TEntity> Create(GridRect gridRect, int cellInitialCapacity, Real cellRatio)
        {
            // Grids made here are always Physical.
            return new SightSpatialGrid<TEntity>(gridRect, cellInitialCapacity, cellRatio, SpatialGridType.Physical);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateObserver(Observer<TEntity> oldObserver, Observer<TEntity> newObserver)
        {
            // Only the old entity and the new sight rect are used, so the entity is assumed to
            // stay the same.
            UpdateEntity(oldObserver.Entity, newObserver.SightRect);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddObserver(Observer<TEntity> observer)
        {
            // Each observer is indexed in the grid by its sight rect, not by its position.
            AddEntity(observer.Entity, observer.SightRect);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool RemoveObserver(Observer<TEntity> observer)
        {
            // Removal is by entity alone; returns false when the entity was not in the grid.
            return RemoveEntity(observer.Entity);
        }
    }
}
