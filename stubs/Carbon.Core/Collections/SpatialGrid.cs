// Stands in for the absent engine: a grid of square cells that finds the items near a point. Callers insert
// (or upsert) items with their positions and query a circle; results come cell by cell in a fixed order, each
// cell in insertion order.
using System.Collections.Generic;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Core.Collections
{
    public class SpatialGrid<T>
    {
        private readonly Dictionary<(long, long), List<(T Item, Vector2 Position)>> mCells = new Dictionary<(long, long), List<(T Item, Vector2 Position)>>();

        public SpatialGrid()
            : this(Real.One, 0)
        {
        }

        public SpatialGrid(Real cellCapacityCoefficient, int cellInitialCapacity)
        {
            CellCapacityCoefficient = cellCapacityCoefficient;
        }

        public Real CellCapacityCoefficient { get; }

        public Real CellWidth { get; set; } = Real.One;

        public void Clear()
        {
            foreach (var cell in mCells.Values)
            {
                cell.Clear();
            }
        }

        public void BusyClearAll() => Clear();

        public void Insert(T item, Vector2 position)
        {
            var key = (CellOf(position.X), CellOf(position.Y));
            if (!mCells.TryGetValue(key, out var cell))
            {
                cell = new List<(T Item, Vector2 Position)>();
                mCells.Add(key, cell);
            }

            cell.Add((item, position));
        }

        // Moves an item already in the grid to its new position, or inserts it.
        public void UpsertOccupant(T occupant, Vector2 position)
        {
            foreach (var cell in mCells.Values)
            {
                cell.RemoveAll(entry => EqualityComparer<T>.Default.Equals(entry.Item, occupant));
            }

            Insert(occupant, position);
        }

        // Takes the item out of the grid; false when it was not in it.
        public bool RemoveEntity(T item)
        {
            var removed = 0;
            foreach (var cell in mCells.Values)
            {
                removed += cell.RemoveAll(entry => EqualityComparer<T>.Default.Equals(entry.Item, item));
            }

            return removed > 0;
        }

        // Occupants inside the circle, added to the neighbours; the querying item itself is included.
        public void FindEligibleNeighbors(T occupant, Circle circle, Collection<T> neighbors)
        {
            Collect(neighbors, circle.Center, circle.Radius);
        }

        // Clears the results, then adds every item within the radius of the centre.
        public void Query(Collection<T> results, Vector2 center, Real radius)
        {
            results.Clear();
            Collect(results, center, radius);
        }

        private void Collect(Collection<T> results, Vector2 center, Real radius)
        {
            var radiusSquared = radius * radius;
            for (var x = CellOf(center.X - radius); x <= CellOf(center.X + radius); ++x)
            {
                for (var y = CellOf(center.Y - radius); y <= CellOf(center.Y + radius); ++y)
                {
                    if (!mCells.TryGetValue((x, y), out var cell))
                    {
                        continue;
                    }

                    for (var i = 0; i < cell.Count; ++i)
                    {
                        var offset = cell[i].Position - center;
                        if (Vector2.Dot(offset, offset) <= radiusSquared)
                        {
                            results.Add(cell[i].Item);
                        }
                    }
                }
            }
        }

        private long CellOf(Real coordinate)
        {
            return (long)(coordinate / CellWidth);
        }
    }
}
