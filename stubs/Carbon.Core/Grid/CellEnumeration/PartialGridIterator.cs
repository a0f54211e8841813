// Stands in for the absent engine: walks the cells of a rectangle of a grid, row by row.
using System.Collections;
using System.Collections.Generic;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Core.Grid.CellEnumeration
{
    public struct PartialGridIterator : IEnumerator<GridCellID>
    {
        private readonly int mMinX;
        private readonly int mMinY;
        private readonly int mEndX;
        private readonly int mEndY;
        private int mX;
        private int mY;

        // The cells that the rectangle (in cell units) touches, clipped to columns by rows.
        public PartialGridIterator(int columns, int rows, Rect cellRect)
            : this(GridRect.FloorToInt(cellRect.Min.X), GridRect.FloorToInt(cellRect.Min.Y),
                   CeilToInt(cellRect.Max.X), CeilToInt(cellRect.Max.Y), columns, rows)
        {
        }

        internal PartialGridIterator(int minX, int minY, int endX, int endY)
            : this(minX, minY, endX, endY, endX, endY)
        {
        }

        private PartialGridIterator(int minX, int minY, int endX, int endY, int columns, int rows)
        {
            mMinX = System.Math.Max(minX, 0);
            mMinY = System.Math.Max(minY, 0);
            mEndX = System.Math.Min(endX, columns);
            mEndY = System.Math.Min(endY, rows);
            mX = mMinX - 1;
            mY = mMinY;
        }

        public GridCellID Current => new GridCellID(mX, mY);
        object IEnumerator.Current => Current;

        public bool MoveNext()
        {
            if (mMinX >= mEndX || mY >= mEndY)
            {
                return false;
            }
            mX += 1;
            if (mX >= mEndX)
            {
                mX = mMinX;
                mY += 1;
            }
            return mY < mEndY;
        }

        public void Reset()
        {
            mX = mMinX - 1;
            mY = mMinY;
        }

        public void Dispose()
        {
        }

        private static int CeilToInt(Real value)
        {
            int floor = GridRect.FloorToInt(value);
            return (Real)floor < value ? floor + 1 : floor;
        }
    }
}
