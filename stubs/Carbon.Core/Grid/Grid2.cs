// Stands in for the absent engine: grid footprints, per-cell payload types and the grid layer marker.
namespace Carbon.Core.Grid
{
    public interface IGridLayer
    {
    }

    // A square footprint of Dimensions by Dimensions cells.
    public readonly struct Grid2
    {
        public readonly int Dimensions;

        public Grid2(int dimensions)
        {
            Dimensions = dimensions;
        }
    }

    public readonly struct SubGrid2
    {
    }

    public struct GridCellTriangle
    {
    }

    public struct GridCellModification
    {
    }

    // Named by an alias only.
    public sealed class Map2D<T>
    {
    }
}
