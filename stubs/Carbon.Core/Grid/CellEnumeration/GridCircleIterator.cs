// Stands in for the absent engine: walks the cells of a grid whose centres lie within a radius of a cell's
// centre, row by row.
using System.Collections;
using System.Collections.Generic;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Core.Grid.CellEnumeration
{
    public struct GridCircleIterator : IEnumerator<GridCellID>
    {
        private readonly int mColumns;
        private readonly int mRows;
        private readonly Real mRadiusSquared;
        private readonly Real mCellSize;
        private readonly GridCellID mCenter;
        private readonly int mReach;
        private int mDx;
        private int mDy;

        public GridCircleIterator(int columns, int rows, Real radius, Real cellSize, GridCellID center)
        {
            mColumns = columns;
            mRows = rows;
            mRadiusSquared = radius * radius;
            mCellSize = cellSize;
            mCenter = center;
            mReach = GridRect.FloorToInt(radius / cellSize);
            mDx = -mReach - 1;
            mDy = -mReach;
        }

        public GridCellID Current => new GridCellID(mCenter.X + mDx, mCenter.Y + mDy);
        object IEnumerator.Current => Current;

        public bool MoveNext()
        {
            while (mDy <= mReach)
            {
                mDx += 1;
                if (mDx > mReach)
                {
                    mDx = -mReach - 1;
                    mDy += 1;
                    continue;
                }
                int x = mCenter.X + mDx;
                int y = mCenter.Y + mDy;
                Real ox = mCellSize * mDx;
                Real oy = mCellSize * mDy;
                if (x >= 0 && y >= 0 && x < mColumns && y < mRows && ox * ox + oy * oy <= mRadiusSquared)
                {
                    return true;
                }
            }
            return false;
        }

        public void Reset()
        {
            mDx = -mReach - 1;
            mDy = -mReach;
        }

        public void Dispose()
        {
        }
    }
}
