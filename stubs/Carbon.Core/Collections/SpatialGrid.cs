// Stands in for the absent engine: a grid of square cells that finds the items near a point. Callers insert
// (or upsert) items with their positions and query a circle; results come cell by cell in a fixed order, each
// cell in insertion order. Items can also be held by the area (rect) they cover, added, moved and removed by
// item, and found by the areas that overlap a rect, in the order they were added.
using System.Collections.Generic;
using Carbon.Core.Grid;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Core.Collections
{
    // What a grid's cells are sized by; the stand-in stores every kind the same way.
    public enum SpatialGridType
    {
        Physical,
        Logical,
    }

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

        // Cells of cellRatio grid cells on a side.
        public SpatialGrid(GridRect gridRect, int cellInitialCapacity, Real cellRatio, SpatialGridType type)
            : this(Real.One, cellInitialCapacity)
        {
            CellWidth = gridRect.CellWidth * cellRatio;
            Type = type;
        }

        public Real CellCapacityCoefficient { get; }

        public SpatialGridType Type { get; }

        public bool IsValid => CellWidth > Real.Zero;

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
        // Takes the item out, whether it is held by its position or by its area.
        public bool RemoveEntity(T item)
        {
            var removed = 0;
            foreach (var cell in mCells.Values)
            {
                removed += cell.RemoveAll(entry => EqualityComparer<T>.Default.Equals(entry.Item, item));
            }

            return RemoveArea(item) || removed > 0;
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

        private readonly Dictionary<T, (Rect Area, long Order)> mAreas = new Dictionary<T, (Rect Area, long Order)>();
        private readonly Dictionary<(long, long), List<T>> mAreaCells = new Dictionary<(long, long), List<T>>();
        private long mNextAreaOrder;

        // Holds the item by the area it covers, in every cell the area overlaps.
        public void AddEntity(T item, Rect area)
        {
            RemoveArea(item);
            mAreas.Add(item, (area, mNextAreaOrder++));
            for (var x = CellOf(area.Min.X); x <= CellOf(area.Max.X); ++x)
            {
                for (var y = CellOf(area.Min.Y); y <= CellOf(area.Max.Y); ++y)
                {
                    if (!mAreaCells.TryGetValue((x, y), out var cell))
                    {
                        cell = new List<T>();
                        mAreaCells.Add((x, y), cell);
                    }
                    cell.Add(item);
                }
            }
        }

        // Moves the item to its new area (it keeps its place in the order), or adds it.
        public void UpdateEntity(T item, Rect area)
        {
            long order = mAreas.TryGetValue(item, out var held) ? held.Order : mNextAreaOrder;
            AddEntity(item, area);
            mAreas[item] = (area, order);
        }

        // False when the item was not held.
        private bool RemoveArea(T item)
        {
            if (!mAreas.TryGetValue(item, out var held))
            {
                return false;
            }

            mAreas.Remove(item);
            for (var x = CellOf(held.Area.Min.X); x <= CellOf(held.Area.Max.X); ++x)
            {
                for (var y = CellOf(held.Area.Min.Y); y <= CellOf(held.Area.Max.Y); ++y)
                {
                    if (mAreaCells.TryGetValue((x, y), out var cell))
                    {
                        cell.Remove(item);
                    }
                }
            }
            return true;
        }

        public bool TryGetArea(T item, out Rect area)
        {
            bool held = mAreas.TryGetValue(item, out var entry);
            area = entry.Area;
            return held;
        }

        // Adds each held item whose area overlaps the rect, once, in the order the items were added.
        public void QueryAreas(Collection<T> results, Rect rect)
        {
            var found = new List<(long Order, T Item)>();
            var seen = new HashSet<T>();
            for (var x = CellOf(rect.Min.X); x <= CellOf(rect.Max.X); ++x)
            {
                for (var y = CellOf(rect.Min.Y); y <= CellOf(rect.Max.Y); ++y)
                {
                    if (!mAreaCells.TryGetValue((x, y), out var cell))
                    {
                        continue;
                    }

                    foreach (T item in cell)
                    {
                        var held = mAreas[item];
                        if (held.Area.Overlaps(rect) && seen.Add(item))
                        {
                            found.Add((held.Order, item));
                        }
                    }
                }
            }

            found.Sort((a, b) => a.Order.CompareTo(b.Order));
            foreach (var entry in found)
            {
                results.Add(entry.Item);
            }
        }

        private long CellOf(Real coordinate)
        {
            return (long)(coordinate / CellWidth);
        }
    }
}
