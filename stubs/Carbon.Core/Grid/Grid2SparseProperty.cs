// Stands in for the absent engine: one value per cell of a grid, storing only the cells that differ from
// the default value.
using System;
using System.Collections.Generic;
using Carbon.Core.Grid.CellEnumeration;

namespace Carbon.Core.Grid
{
    public sealed class Grid2SparseProperty<T>
    {
        private readonly Dictionary<GridCellID, T> mValues = new Dictionary<GridCellID, T>();
        private GridRect mGridRect;

        public T DefaultValue { get; set; }

        public Grid2SparseProperty(T defaultValue)
        {
            DefaultValue = defaultValue;
        }

        // The stand-in keeps no value scale, so only the stored cells are reset.
        public void Initialise(int expectedCapacity, T maxValue, int maxLevel)
        {
            mValues.Clear();
            mValues.EnsureCapacity(expectedCapacity);
        }

        public void AssignGridRect(GridRect gridRect) => mGridRect = gridRect;

        public bool IsWithinGrid(GridCellID cell) => mGridRect != null && mGridRect.IsValidCell(cell);

        public PartialGridIterator GetFullGridIterator()
        {
            return mGridRect == null
                ? new PartialGridIterator(0, 0, 0, 0)
                : new PartialGridIterator(0, 0, mGridRect.Columns, mGridRect.Rows);
        }

        public bool TryGetValue(GridCellID cell, out T value) => mValues.TryGetValue(cell, out value);

        public T GetValue(GridCellID cell) => mValues.TryGetValue(cell, out T value) ? value : DefaultValue;

        public void SetValue(GridCellID cell, T value)
        {
            if (EqualityComparer<T>.Default.Equals(value, DefaultValue))
            {
                mValues.Remove(cell);
            }
            else
            {
                mValues[cell] = value;
            }
        }

        public T this[GridCellID cell]
        {
            get => GetValue(cell);
            set => SetValue(cell, value);
        }

        // Each cell becomes combine(old, value), where a cell never set counts as initialValue.
        public void SetValues(IEnumerable<GridCellID> cells, T value, Func<T, T, T> combine, T initialValue)
        {
            foreach (GridCellID cell in cells)
            {
                T old = mValues.TryGetValue(cell, out T stored) ? stored : initialValue;
                SetValue(cell, combine(old, value));
            }
        }

        // True when every cell of the area holds the given value.
        public bool IsDefault(GridRect area, T value)
        {
            for (int y = 0; y < area.Rows; ++y)
            {
                for (int x = 0; x < area.Columns; ++x)
                {
                    if (!EqualityComparer<T>.Default.Equals(GetValue(ToOwnCell(area, x, y)), value))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        // The number of cells of the area that hold something other than the default value.
        public int Overlap(GridRect area)
        {
            int count = 0;
            for (int y = 0; y < area.Rows; ++y)
            {
                for (int x = 0; x < area.Columns; ++x)
                {
                    if (!EqualityComparer<T>.Default.Equals(GetValue(ToOwnCell(area, x, y)), DefaultValue))
                    {
                        count += 1;
                    }
                }
            }
            return count;
        }

        // A cell of another rectangle, found through its world centre; without an own rectangle the
        // cells are counted from the world origin in the area's cell width.
        private GridCellID ToOwnCell(GridRect area, int x, int y)
        {
            var centre = area.GetCellCenterPosition(new GridCellID(x, y));
            return mGridRect != null
                ? mGridRect.GetCellIDForVector(mGridRect.GetPointInLocalSpace(centre))
                : new GridCellID(GridRect.FloorToInt(centre.X / area.CellWidth), GridRect.FloorToInt(centre.Y / area.CellWidth));
        }
    }
}
