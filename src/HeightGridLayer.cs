/*
 * Keeps three grids sized from the grid rect: a height tier, a stored height and a terrain normal
 * for each cell, which SetHeight writes together. A height read first takes the grid rect's
 * snapped sample and returns it when it is positive. Otherwise it installs HeightFieldHeight as
 * the sampling function and interpolates bilinearly from the cell and its east, north and
 * north-east neighbours, sampling any neighbour that is off the grid. Tier queries either snap to
 * the tier grid or turn a tier number into a height through CellHeight.
 */
using System;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Grid;
using Carbon.Core.Numerics;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pathfinding;

namespace Carbon.Simulation
{
    public sealed class HeightGridLayer : IGridLayer
    {
        /// <summary>
        /// Set once by the static constructor.
        /// </summary>
        public static readonly Real kTerrainVerticalOffset;

        private Grid2Property<ushort> mHeightTier;
        public Grid2Property<ushort> HeightTier
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => mHeightTier;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set => mHeightTier = value;
        }

        private Grid2Property<Real> mHeightField;
        public Grid2Property<Real> HeightField
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => mHeightField;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set => mHeightField = value;
        }

        private Grid2Property<Vector3> mTerrainNormal;
        public Grid2Property<Vector3> TerrainNormal
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => mTerrainNormal;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set => mTerrainNormal = value;
        }

        /// <summary>
        /// Height of one tier. Reads scale stored HeightField values by it, and GetHeightAtTier
        /// steps by it.
        /// </summary>
        public readonly Real CellHeight;
        public readonly Real HalfCellHeight;

        /// <summary>
        /// Callback used for neighbours off the grid. BilinearInterpolateHeight calls it without a
        /// null check and clears it afterwards, so it must be set right before each interpolation,
        /// as both GetHeight overloads do.
        /// </summary>
        private Func<GridRect, Vector2, Real> mHeightSamplingFunction;

        /// <summary>
        /// A layer over the grid's cells, each at tier zero and height zero with its normal up
        /// until SetHeight gives it others; a tier is the given cell height tall.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public HeightGridLayer(GridRect gridRect, Real cellHeight)
        {
            HeightTier = new Grid2Property<ushort>(gridRect.Columns, gridRect.Rows);
            HeightField = new Grid2Property<Real>(gridRect.Columns, gridRect.Rows);
            TerrainNormal = new Grid2Property<Vector3>(gridRect.Columns, gridRect.Rows);
            // Every cell starts with the up normal (0, 1, 0), which matches the Y-up positions
            // that GetPositionWithHeight builds. Tiers and heights start at zero.
            for (int x = 0; x < gridRect.Columns; ++x)
            {
                for (int y = 0; y < gridRect.Rows; ++y)
                {
                    TerrainNormal[new GridCellID(x, y)] = new Vector3(Real.Zero, Real.One, Real.Zero);
                }
            }
            CellHeight = cellHeight;
            // Cached for GetHeightAtTier, which subtracts it.
            HalfCellHeight = cellHeight / 2;
        }

        /// <summary>
        /// Blends the heights of the cell under the position and of its east, north and north-east
        /// neighbours, scaling each stored value by CellHeight. Requires mHeightSamplingFunction to
        /// be set.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Real BilinearInterpolateHeight(GridRect gridRect, Vector2 mapPos)
        {
            const int kIndexOffset = 1;

            NeighbourCellHeight eastCell = new(false);
            // The cell comes from truncating each coordinate of the position as given.
            GridCellID cellID = new((int)mapPos.X, (int)mapPos.Y);
            NeighbourCellHeight northCell = new(false);
            NeighbourCellHeight northEastCell = new(false);

            // A neighbour past the grid's last column or row keeps Success false and later takes
            // the sampled value.
            if (gridRect.IsInBoundsX(cellID.X + kIndexOffset))
            {
                eastCell = new(true);
                eastCell.KeyHeight = HeightField[new GridCellID(cellID.X + kIndexOffset, cellID.Y)] * CellHeight;
            }

            if (gridRect.IsInBoundsX(cellID.X + kIndexOffset) && gridRect.IsInBoundsY(cellID.Y + kIndexOffset))
            {
                northEastCell = new(true);
                northEastCell.KeyHeight = HeightField[new GridCellID(cellID.X + kIndexOffset, cellID.Y + kIndexOffset)] * CellHeight;
            }

            if (gridRect.IsInBoundsY(cellID.Y + kIndexOffset))
            {
                northCell = new(true);
                northCell.KeyHeight = HeightField[new GridCellID(cellID.X, cellID.Y + kIndexOffset)] * CellHeight;
            }

            Real cellWidth = gridRect.CellWidth;
            Real xWest = mapPos.X;
            Real zSouth = mapPos.Y;
            // The weights come from each coordinate's remainder by the cell width. With a width of
            // 1 and an X of 3.25, the column is 3, xWeight1 (the west side) is 0.75 and xWeight0
            // (the east side) is 0.25.
            Real xWeight1 = 1 - xWest % cellWidth;
            Real xWeight0 = 1 - xWeight1;
            Real zWeight1 = 1 - zSouth % cellWidth;
            Real zWeight0 = 1 - zWeight1;


            //Slopes for each grid
            //  z2 -- w2      z2 -- PZ -- w2
            //  |      |      |     |      |
            //  |      |  vs  PX -- p -- PW
            //  |      |      |     |      |
            //  z1 -- w1      z1 -- PY -- w1

            //PX, xAverage, zWeight0
            Real zSouthWestHeight = HeightField[cellID] * CellHeight;
            // The sampling function runs on every call, even when every neighbour is on the grid.
            Real randomMapLocationHeight = mHeightSamplingFunction(gridRect, mapPos);


            //PY, xAverage, zWeight1
            Real zNorthWestHeight = northCell.KeyHeight;


            //PW, xWeight0, zAverage
            Real zNorthEastHeight = northEastCell.KeyHeight;


            //PZ, xWeight1, zAverage
            Real zSouthEastHeight = eastCell.KeyHeight;


            {
                if (!eastCell.Success)
                {
                    zSouthEastHeight = randomMapLocationHeight;
                }

                if (!northCell.Success)
                {
                    zNorthWestHeight = randomMapLocationHeight;
                }

                if (!northEastCell.Success)
                {
                    zNorthEastHeight = randomMapLocationHeight;
                }

                // Cleared after use, so the next interpolation needs the field set again.
                mHeightSamplingFunction = null;
            }


            //New amazing height equation
            Real xAverage = zSouthWestHeight * xWeight1 + zSouthEastHeight * xWeight0;
            // Each row blends west and east by the X weights, then the rows are blended by the Z
            // weights. For example, with X weights 0.75/0.25 and Z weights 0.5/0.5, south heights
            // 4 and 8 give 5, north heights 8 and 8 give 8, and the result is 6.5.
            Real zAverage = zNorthWestHeight * xWeight1 + zNorthEastHeight * xWeight0;
            return xAverage * zWeight1 + zAverage * zWeight0;
        }


        /// <summary>
        /// Turns the map position into cell units by dividing by the cell width, then scales the
        /// stored height there by CellHeight.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Real HeightFieldHeight(GridRect gridRect, Vector2 mapPos)
        {
            Vector2 worldspacePos = mapPos / gridRect.CellWidth;
            Real calculatedHeight = HeightField[worldspacePos] * CellHeight;

            return calculatedHeight;
        }

        /// <summary>
        /// Compares tier numbers only; stored heights and normals play no part.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsCellsSameHeight(GridCellID cellID_A, GridCellID cellID_B)
        {
            return HeightTier[cellID_A] == HeightTier[cellID_B];
        }

        // one level per terrian cell, height value, and terrain normal
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetHeight(ushort heightTier, Real absoluteHeight, Vector3 terrainNormal, GridCellID cellID)
        {
            HeightTier[cellID] = heightTier;
            HeightField[cellID] = absoluteHeight;
            TerrainNormal[cellID] = terrainNormal;
        }

        /// <summary>
        /// What the layer holds at a cell: its height tier.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public HeightContent GetContent(GridCellID cellID)
        {
            // A null tier grid or a cell outside its columns and rows yields tier 0. The ushort
            // tier is widened to float for HeightContent.
            return new HeightContent(HeightTier != null && cellID.X >= 0 && cellID.Y >= 0 && cellID.X < HeightTier.Columns && cellID.Y < HeightTier.Rows ? HeightTier[cellID] : (ushort)0);
        }

        public readonly struct HeightContent
        {
            public readonly float Height;

            public HeightContent(float height)
            {
                Height = height;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Real GetHeight(GridRect gridRect, Vector2 mapPosition)
        {
            Real heightSampled = gridRect.SnapToGridHeightSampled(mapPosition, HeightField, CellHeight);
            // Only a strictly positive snapped sample is returned directly. A zero or negative
            // sample falls through to interpolation.
            if (heightSampled.Sign() > 0)
                return heightSampled;

            // Must come before the interpolation call, which invokes this field and then clears
            // it.
            mHeightSamplingFunction = HeightFieldHeight;
            Real interpolatedHeight = BilinearInterpolateHeight(gridRect, mapPosition);

            return interpolatedHeight;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Real GetHeight(GridRect gridRect, Vector2 mapPosition, out Vector3 groundNormal)
        {
            Real heightSampled = gridRect.SnapToGridHeightSampled(mapPosition, HeightField, CellHeight);
            if (heightSampled.Sign() > 0)
            {
                groundNormal = gridRect.SnapToGridVectorSampled(mapPosition, TerrainNormal);
                return heightSampled;
            }

            mHeightSamplingFunction = HeightFieldHeight;
            Real interpolatedHeight = BilinearInterpolateHeight(gridRect, mapPosition);

            // On the interpolated path the normal is default, which is the zero vector.
            groundNormal = default;
            return interpolatedHeight;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ushort GetHeightTier(GridRect gridRect, Vector2 mapPosition)
        {
            // Snaps the position to a cell and returns that cell's tier, with no interpolation.
            return gridRect.SnapToGridSampled(mapPosition, HeightTier);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Real GetHeightAtTier(ushort heightTier)
        {
            Real heightTierReal = heightTier;
            Real zeroIndexHeightTier = heightTierReal - Real.One;
            // Tiers count from 1. With a CellHeight of 2, tier 3 gives (3 - 1) * 2 - 1 = 3, tier 1
            // gives -1 and tier 0 gives -3.
            Real heightAtTier = zeroIndexHeightTier * CellHeight - HalfCellHeight;
            return heightAtTier;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Vector3 GetPositionWithHeight(GridRect gridRect, Vector2 mapPosition)
        {
            Real height = GetHeight(gridRect, mapPosition);
            // Map X stays X, the height becomes Y and map Y becomes Z.
            return new(mapPosition.X, height, mapPosition.Y);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Vector3 GetPositionWithHeight(GridRect gridRect, Vector2 mapPosition, out Vector3 groundNormal)
        {
            Real height = GetHeight(gridRect, mapPosition, out groundNormal);
            return new(mapPosition.X, height, mapPosition.Y);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static HeightGridLayer()
        {
            // The literal is converted to the simulation's fixed-point Real by ToSimQ64.
            kTerrainVerticalOffset = 0.75.ToSimQ64();
        }
    }
}
