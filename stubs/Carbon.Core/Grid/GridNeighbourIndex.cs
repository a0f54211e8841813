// Stands in for the absent engine: a neighbour direction's index, and a cell reached from another by a
// neighbour index (invalid outside the grid).
namespace Carbon.Core.Grid
{
    public readonly struct GridIndexAndOffset
    {
        public readonly GridCellID gridIndex;
        public readonly bool IsValid;

        public GridIndexAndOffset(GridCellID cell, bool isValid)
        {
            gridIndex = cell;
            IsValid = isValid;
        }
    }

    public static class GridCellNeighbourIndex
    {
        extension(GridCellNeighbour neighbour)
        {
            // The direction's place among the eight, clockwise from North.
            public int index => (int)neighbour;
        }
    }
}
