using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Grid;
using Carbon.Core.Numerics;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Units;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// Describes how placing a structure changes grid pathing, anchored at one cell.
    /// </summary>
    public struct GridConnectivityModifierPayload
    {
        public readonly Grid2 Foundation;
        
        public readonly Grid2Property<GridCellModification> PathStateModifier;
        
        public readonly GridCellID Anchor;
        
        /// <summary>
        /// Kept so the checksum does not have to hash the full attributes.
        /// </summary>
        public readonly int AttributesChecksum;
        
        public readonly ConstructionLayer Layer;
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GridConnectivityModifierPayload(GridConnectivityModifierAttributes attributes, GridCellID anchor, ConstructionLayer layer)
        {
            Foundation = attributes.Foundation;
            PathStateModifier = attributes.CellModifiers;
            Anchor = anchor;
            AttributesChecksum = attributes.Checksum;
            Layer = layer;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetChecksum()
        {
            var result = new HashCode();
            result.Append(AttributesChecksum);
            result.Append(Anchor.GetHashCode());
            result.Append((int)Layer);
            return result;
        }

        /// <summary>
        /// Computes the upper and lower cells, in world grid coordinates, that represent only the 
        /// regions that are different from the boundary region.
        /// Returns the respective min and max boundary-crossing only cells. If no such cells exists,
        /// min and max will not intersect with each other.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ComputePartialBoundaryRegionCells(Grid2 grid, out GridCellID minCell, out GridCellID maxCell)
        {
            // The footprint's outer ring of cells is its boundary; what lies inside it differs
            // from the boundary. A footprint of two cells or fewer across has no such cells.
            minCell = new GridCellID(Anchor.X + 1, Anchor.Y + 1);
            maxCell = new GridCellID(Anchor.X + Foundation.Dimensions - 2, Anchor.Y + Foundation.Dimensions - 2);
            ClampToGrid(grid, ref minCell, ref maxCell);
        }
        
        /// <summary>
        /// Returns the occupied region projected to the world grid, including a 1-cell margin of free space around the
        /// occupied space (as given by its bounds) and the boundary cells.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SubGrid2 GetOccupiedRegionAndSurroundingsSubgrid(Grid2 worldGrid)
        {
            var minCell = new GridCellID(Anchor.X - 1, Anchor.Y - 1);
            var maxCell = new GridCellID(Anchor.X + Foundation.Dimensions, Anchor.Y + Foundation.Dimensions);
            ClampToGrid(worldGrid, ref minCell, ref maxCell);
            return new SubGrid2(minCell, maxCell);
        }

        /// <summary>
        /// The cells the footprint covers on the world grid, anchored at its minimum corner.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SubGrid2 GetOccupiedRegionSubgrid()
        {
            return new SubGrid2(Anchor, new GridCellID(Anchor.X + Foundation.Dimensions - 1, Anchor.Y + Foundation.Dimensions - 1));
        }

        /// <summary>
        /// Keeps both corners on a grid of that many cells across; a grid without dimensions
        /// keeps them as they are.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ClampToGrid(Grid2 grid, ref GridCellID minCell, ref GridCellID maxCell)
        {
            if (grid.Dimensions <= 0)
            {
                return;
            }

            minCell = new GridCellID(System.Math.Max(minCell.X, 0), System.Math.Max(minCell.Y, 0));
            maxCell = new GridCellID(System.Math.Min(maxCell.X, grid.Dimensions - 1), System.Math.Min(maxCell.Y, grid.Dimensions - 1));
        }
    }

    public struct GridModifierPayloads
    {
        public readonly GridConnectivityModifierPayload Connectivity;

        public readonly GridSightModifierPayload Sight;
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GridModifierPayloads(GridConnectivityModifierPayload connectivity, GridSightModifierPayload sight)
        {
            Connectivity = connectivity;
            Sight = sight;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetChecksum()
        {
            var result = new HashCode();
            result.Append(Connectivity.GetChecksum());
            result.Append(Sight.GetChecksum());
            return result;
        }
    }
}
