// Stands in for the absent engine: a rectangle of square cells anchored in world space; converts between
// world positions and cells.
using Carbon.Core.Numerics.Q64;

namespace Carbon.Core.Grid
{
    public sealed class GridRect
    {
        public static readonly GridRect Zero = new GridRect();
        public static readonly GridRect Empty = Zero;
        public static readonly GridRect None = Zero;

        public readonly ushort Columns;
        public readonly ushort Rows;
        public readonly Real CellWidth;
        public readonly Vector2 AnchorCorner;

        public GridRect() : this(0, 0, Real.One, Vector2.Zero)
        {
        }

        public GridRect(ushort columns, ushort rows, Real cellWidth, Vector2 anchorCorner)
        {
            Columns = columns;
            Rows = rows;
            CellWidth = cellWidth;
            AnchorCorner = anchorCorner;
        }

        // A rect at a position of the given size in cells of the given width; a size beyond what a
        // grid's cells can count (more than 65535 on a side) makes a rect without cells.
        public GridRect(Vector2 position, Vector2 size, float cellWidth)
        {
            CellWidth = (Real)cellWidth;
            Real columns = size.X / CellWidth;
            Real rows = size.Y / CellWidth;
            bool countable = columns >= 0 && rows >= 0 && columns <= ushort.MaxValue && rows <= ushort.MaxValue;
            Columns = countable ? (ushort)(int)columns : (ushort)0;
            Rows = countable ? (ushort)(int)rows : (ushort)0;
            AnchorCorner = position;
            Position = position;
        }

        // Where the rect stands now (a moving grid follows its owner).
        public Vector2 Position { get; set; }

        public CellCoordinate MinCoordinates => new CellCoordinate(0, 0);

        public GridCell GetCell(CellCoordinate coordinates) => new GridCell(coordinates);

        // The value a layer of the grid holds for a team at the cell; a plain rect holds none.
        public int GetValue(GridCell cell, int layer, int team) => 0;

        public bool IsEmpty => Columns <= 0 || Rows <= 0;
        public bool IsValid => !IsEmpty;
        public int Area => Columns * Rows;
        // Columns by rows.
        public IntVector2 Size => new IntVector2(Columns, Rows);
        public Real RightExtent => CellWidth * Columns;
        public Real TopExtent => CellWidth * Rows;
        public GridCellID MinCellID => new GridCellID(0, 0);

        public bool IsInBoundsX(int x) => x >= 0 && x < Columns;
        public bool IsInBoundsY(int y) => y >= 0 && y < Rows;
        public bool IsValidCell(GridCellID cell) => IsInBoundsX(cell.X) && IsInBoundsY(cell.Y);
        public bool Contains(GridCellID cell) => IsValidCell(cell);
        public bool ContainsIndex(int index) => IsValidCell(GridCellID.FromIndex(index));

        public bool Contains(Vector2 position)
        {
            Vector2 local = GetPointInLocalSpace(position);
            return local.X >= Real.Zero && local.Y >= Real.Zero && local.X < RightExtent && local.Y < TopExtent;
        }

        public Vector2 GetPointInLocalSpace(Vector2 position) => position - AnchorCorner;

        // The cell under a point given relative to the anchor corner; not clamped.
        public GridCellID GetCellIDForVector(Vector2 localPosition)
        {
            return new GridCellID(FloorToInt(localPosition.X / CellWidth), FloorToInt(localPosition.Y / CellWidth));
        }

        // The cell under a world position, or None when the position is off the grid.
        public GridCellID GetCellID(Vector2 position)
        {
            return Contains(position) ? GetCellIDForVector(GetPointInLocalSpace(position)) : GridCellID.None;
        }

        public GridCellID WorldPositionToCell(Vector2 position) => GetCellID(position);

        public Vector2 GetCellCenterPosition(GridCellID cell)
        {
            Real half = CellWidth / 2;
            return AnchorCorner + new Vector2(CellWidth * cell.X + half, CellWidth * cell.Y + half);
        }

        public Vector2 PointInsideClosestTo(Vector2 position)
        {
            Vector2 local = GetPointInLocalSpace(position);
            // Just short of the far edge, so the point stays in the last column or row.
            Real inset = CellWidth / 65536;
            return AnchorCorner + new Vector2(Clamp(local.X, RightExtent - inset), Clamp(local.Y, TopExtent - inset));
        }

        public GridCellID NextCellHorizontally(GridCellID cell) => new GridCellID(cell.X + 1, cell.Y);
        public GridCellID NextCellVertically(GridCellID cell) => new GridCellID(cell.X, cell.Y + 1);

        // The area given by a world centre and size, in cell units relative to the anchor corner.
        public Rect NormalizeCellRect(Vector2 centre, Vector2 size)
        {
            Vector2 local = GetPointInLocalSpace(centre);
            Vector2 min = new Vector2((local.X - size.X / 2) / CellWidth, (local.Y - size.Y / 2) / CellWidth);
            return Rect.Create(min, min + new Vector2(size.X / CellWidth, size.Y / CellWidth));
        }

        // The world area that one cell covers.
        public Rect NormalizeCellRect(GridCellID cell)
        {
            Vector2 min = AnchorCorner + new Vector2(CellWidth * cell.X, CellWidth * cell.Y);
            return Rect.Create(min, min + new Vector2(CellWidth, CellWidth));
        }

        public Rect ToWorldRect() => Rect.Create(AnchorCorner, AnchorCorner + new Vector2(RightExtent, TopExtent));

        public T SnapToGridSampled<T>(Vector2 position, Grid2Property<T> property)
        {
            return property[GetCellID(PointInsideClosestTo(position))];
        }

        public Real SnapToGridHeightSampled(Vector2 position, Grid2Property<Real> heights, Real cellHeight)
        {
            return SnapToGridSampled(position, heights) * cellHeight;
        }

        public Vector3 SnapToGridVectorSampled(Vector2 position, Grid2Property<Vector3> vectors)
        {
            return SnapToGridSampled(position, vectors);
        }

        // Floor that holds whether the scalar's conversion to long truncates or floors.
        internal static int FloorToInt(Real value)
        {
            int result = (int)(long)value;
            if ((Real)result > value)
            {
                result -= 1;
            }
            return result;
        }

        private static Real Clamp(Real value, Real max)
        {
            if (value < Real.Zero)
            {
                return Real.Zero;
            }
            return value > max ? max : value;
        }
    }
}
