/*
 * Holds a sparse map from grid cell to triangle value behind IGrid2Property, so only written cells
 * take storage and unwritten ones read as the default triangle.
 */
using Carbon.Core.Grid;
using Carbon.Core.Pathfinding;

namespace Carbon.Simulation
{
    public sealed class GridSight : IGrid2Property<GridCellTriangle>
    {
        private const int kExpectedCapacity = 0;
        private readonly Grid2SparseProperty<GridCellTriangle> mSightInfo;

        public GridSight()
        {
            mSightInfo = new Grid2SparseProperty<GridCellTriangle>(default);
        }

        /// <summary>
        /// Members are explicit interface implementations, usable only through an IGrid2Property
        /// reference; the indexer casts this to that interface to reuse the get and set methods.
        /// </summary>
        GridCellTriangle IGrid2Property<GridCellTriangle>.this[GridCellID cellID]
        {
            get => ((IGrid2Property<GridCellTriangle>)this).GetValueForCell(cellID);
            set => ((IGrid2Property<GridCellTriangle>)this).SetValueForCell(cellID, value);
        }

        GridCellTriangle IGrid2Property<GridCellTriangle>.GetValueForCell(GridCellID cellID)
        {
            if (mSightInfo.TryGetValue(cellID, out GridCellTriangle cellTriangle))
            {
                return cellTriangle;
            }

            return default;
        }

        void IGrid2Property<GridCellTriangle>.SetValueForCell(
            GridCellID cellID,
            GridCellTriangle value
        )
        {
            mSightInfo[cellID] = value;
        }
    }
}
