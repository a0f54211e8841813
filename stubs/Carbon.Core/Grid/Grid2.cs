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

    // A rectangle of a grid's cells, from Min to Max inclusive; empty when Min passes Max.
    public readonly struct SubGrid2
    {
        public readonly GridCellID Min;
        public readonly GridCellID Max;

        public SubGrid2(GridCellID min, GridCellID max)
        {
            Min = min;
            Max = max;
        }

        public bool IsEmpty => Min.X > Max.X || Min.Y > Max.Y;

        public bool Contains(GridCellID cell) => cell.X >= Min.X && cell.X <= Max.X && cell.Y >= Min.Y && cell.Y <= Max.Y;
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
