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
        private SightSpatialGrid(GridRect gridRect, int cellInitialCapacity, Real cellRatio, SpatialGridType type)
            : base(gridRect, cellInitialCapacity, cellRatio, type)
        {
        }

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

        /// <summary>
        /// The observers whose sight rect overlaps the query's circle, in the order they were
        /// added; whether each one sees is the query's to decide.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GatherItems<TQuery>(TQuery query, Collection<Entity<TEntity>> items)
            where TQuery : ICommanderSightQuery<TEntity>
        {
            var radius = query.Radius;
            QueryAreas(items, new Rect(query.Position, radius * 2, radius * 2));
        }

        /// <summary>
        /// The observers whose sight rect overlaps the circle, in the order they were added.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GatherItemsNearCircle(Collection<Entity<TEntity>> items, Circle circle)
        {
            QueryAreas(items, new Rect(circle.Center, circle.Radius * 2, circle.Radius * 2));
        }

        /// <summary>
        /// The observers whose sight rect holds the point and that stand in the given relation to
        /// the grid's commander. A grid holds its own commander's observers, so only Self finds
        /// any.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetItemsFromPoint(Vector2 point, Collection<Entity<TEntity>> items, DiplomacyState relation)
        {
            if (relation != DiplomacyState.Self)
            {
                return;
            }

            QueryAreas(items, new Rect(point, Real.Zero, Real.Zero));
        }

        /// <summary>
        /// The observers over one cell of the map, handed out read-only: each cell lists the
        /// observers whose sight rect overlaps the map cell. The caller gives the collection back
        /// through DiscardReadOnlyCells.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Collection<Cell> GetCells(GridRect gridRect, GridCellID mapCell)
        {
            var entities = new Collection<Entity<TEntity>>();
            QueryAreas(entities, gridRect.NormalizeCellRect(mapCell));

            var cell = new Cell();
            foreach (var entity in entities)
            {
                TryGetArea(entity, out Rect sightRect);
                cell.Observers.Add(new Observer<TEntity>(entity, sightRect));
            }

            var cells = new Collection<Cell>(1);
            cells.Add(cell);
            return cells;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DiscardReadOnlyCells(Collection<Cell> cells)
        {
            cells.Clear();
        }

        /// <summary>
        /// A read-only view of the observers over one map cell.
        /// </summary>
        public sealed class Cell
        {
            public readonly Collection<Observer<TEntity>> Observers = new Collection<Observer<TEntity>>();
        }
    }
}
