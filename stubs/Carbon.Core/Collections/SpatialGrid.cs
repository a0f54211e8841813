// Stands in for the absent engine: a grid of items by position; occupants (upsert, neighbours in insertion
// order) and square cells (insert, query cell by cell) are the two ways callers use it.
using System.Collections.Generic;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Core.Collections
{
    public class SpatialGrid<T>
    {
        private readonly Collection<T> mOccupants;
        private readonly Collection<Vector2> mPositions;

        public SpatialGrid()
            : this(Real.One, 0)
        {
        }

        public SpatialGrid(Real cellCapacityCoefficient, int cellInitialCapacity)
        {
            CellCapacityCoefficient = cellCapacityCoefficient;
            mOccupants = new Collection<T>(cellInitialCapacity);
            mPositions = new Collection<Vector2>(cellInitialCapacity);
        }

        public Real CellCapacityCoefficient { get; }

        public void BusyClearAll()
        {
            mOccupants.Clear();
            mPositions.Clear();
        }

        public void UpsertOccupant(T occupant, Vector2 position)
        {
            var index = mOccupants.IndexOf(occupant);
            if (index < 0)
            {
                mOccupants.Add(occupant);
                mPositions.Add(position);
                return;
            }

            mPositions[index] = position;
        }

        // Occupants inside the circle, in insertion order; the querying item itself is included.
        public void FindEligibleNeighbors(T occupant, Circle circle, Collection<T> neighbors)
        {
            var sqrRadius = circle.Radius * circle.Radius;
            for (int i = 0; i < mOccupants.Count; i++)
            {
                if ((mPositions[i] - circle.Center).SqrMagnitude <= sqrRadius)
                {
                    neighbors.Add(mOccupants[i]);
                }
            }
        }

        private readonly Dictionary<(long, long), List<(T Item, Vector2 Position)>> mCells = new Dictionary<(long, long), List<(T Item, Vector2 Position)>>();

        public Real CellWidth { get; set; } = Real.One;

        public void Clear()
        {
            foreach (var cell in mCells.Values)
            {
                cell.Clear();
            }
        }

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

        // Clears the results, then adds every item within the radius of the centre, cell by cell in
        // a fixed order, each cell in insertion order.
        public void Query(Collection<T> results, Vector2 center, Real radius)
        {
            results.Clear();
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
