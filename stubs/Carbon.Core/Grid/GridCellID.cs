// Stands in for the absent engine: a cell of a grid by column and row, and the eight neighbour directions.
using System;

namespace Carbon.Core.Grid
{
    public enum GridCellNeighbour
    {
        North,
        NorthEast,
        East,
        SouthEast,
        South,
        SouthWest,
        West,
        NorthWest
    }

    public readonly struct GridCellID : IEquatable<GridCellID>
    {
        public static readonly GridCellID None = new GridCellID(-1, -1);

        public readonly int X;
        public readonly int Y;

        public GridCellID(int x, int y)
        {
            X = x;
            Y = y;
        }

        // Column in the low 16 bits, row in the high 16 bits; independent of the grid's width.
        public int Index => (Y << 16) | (X & 0xFFFF);

        internal static GridCellID FromIndex(int index) => new GridCellID((short)(index & 0xFFFF), index >> 16);

        public GridCellID GetNeighborCell(GridCellNeighbour neighbour)
        {
            switch (neighbour)
            {
                case GridCellNeighbour.North: return new GridCellID(X, Y + 1);
                case GridCellNeighbour.NorthEast: return new GridCellID(X + 1, Y + 1);
                case GridCellNeighbour.East: return new GridCellID(X + 1, Y);
                case GridCellNeighbour.SouthEast: return new GridCellID(X + 1, Y - 1);
                case GridCellNeighbour.South: return new GridCellID(X, Y - 1);
                case GridCellNeighbour.SouthWest: return new GridCellID(X - 1, Y - 1);
                case GridCellNeighbour.West: return new GridCellID(X - 1, Y);
                default: return new GridCellID(X - 1, Y + 1);
            }
        }

        public static bool operator ==(GridCellID a, GridCellID b) => a.X == b.X && a.Y == b.Y;
        public static bool operator !=(GridCellID a, GridCellID b) => !(a == b);

        public bool Equals(GridCellID other) => this == other;
        public override bool Equals(object obj) => obj is GridCellID other && this == other;
        public override int GetHashCode() => Index;
        public override string ToString() => $"({X}, {Y})";
    }
}
