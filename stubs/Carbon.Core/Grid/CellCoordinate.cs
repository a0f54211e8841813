// Stands in for the absent engine: a cell's column and row, stepped along a row and down rows, and a cell
// of a grid by its coordinates.
using Carbon.Core.Numerics.Q64;

namespace Carbon.Core.Grid
{
    public struct CellCoordinate
    {
        public int X;
        public int Y;

        public CellCoordinate(int x, int y)
        {
            X = x;
            Y = y;
        }

        // The cell a position falls in (cells of one unit).
        public CellCoordinate(Vector2 position)
        {
            X = (int)position.X;
            Y = (int)position.Y;
        }

        public void NextColumn() => ++X;

        public void NextRow() => ++Y;
    }

    public readonly struct GridCell : System.IEquatable<GridCell>
    {
        public readonly CellCoordinate Coordinates;

        public GridCell(CellCoordinate coordinates)
        {
            Coordinates = coordinates;
        }

        public static implicit operator GridCellID(GridCell cell) => new GridCellID(cell.Coordinates.X, cell.Coordinates.Y);

        public bool Equals(GridCell other) => Coordinates.X == other.Coordinates.X && Coordinates.Y == other.Coordinates.Y;

        public override bool Equals(object obj) => obj is GridCell other && Equals(other);

        public override int GetHashCode() => System.HashCode.Combine(Coordinates.X, Coordinates.Y);

        public static bool operator ==(GridCell a, GridCell b) => a.Equals(b);

        public static bool operator !=(GridCell a, GridCell b) => !a.Equals(b);
    }
}
