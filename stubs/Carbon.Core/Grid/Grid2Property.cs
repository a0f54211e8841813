// Stands in for the absent engine: one value per cell of a grid, stored densely.
using System;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Core.Grid
{
    public interface IGrid2Property<T>
    {
        T this[GridCellID cellID] { get; set; }
        T GetValueForCell(GridCellID cellID);
        void SetValueForCell(GridCellID cellID, T value);
    }

    public sealed class Grid2Property<T>
    {
        private readonly T[] mValues;

        public readonly int Columns;
        public readonly int Rows;

        public Grid2Property(int columns, int rows)
        {
            Columns = columns;
            Rows = rows;
            mValues = new T[columns * rows];
        }

        public T this[GridCellID cell]
        {
            get => mValues[IndexOf(cell)];
            set => mValues[IndexOf(cell)] = value;
        }

        // A position in cell units; points off the grid read the nearest edge cell.
        public T this[Vector2 cellPosition]
        {
            get
            {
                int x = System.Math.Clamp(GridRect.FloorToInt(cellPosition.X), 0, Columns - 1);
                int y = System.Math.Clamp(GridRect.FloorToInt(cellPosition.Y), 0, Rows - 1);
                return mValues[y * Columns + x];
            }
        }

        private int IndexOf(GridCellID cell)
        {
            if (cell.X < 0 || cell.Y < 0 || cell.X >= Columns || cell.Y >= Rows)
            {
                throw new ArgumentOutOfRangeException(nameof(cell), $"cell {cell} is outside a {Columns}x{Rows} grid");
            }
            return cell.Y * Columns + cell.X;
        }
    }
}
