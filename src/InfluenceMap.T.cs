/*
 * Holds a 2D grid of numeric values kept in a sparse grid property. Reads go through GetValue, and
 * writes go through SetValue, which drops any cell outside the grid. Region queries over a rect, a
 * radius or the whole grid build a cell iterator. They then either fold values with
 * AggregateValues and the static sum, min and max operators, or rewrite them with a
 * CellValueModifier through ModifyValues. Initialise must run before the map is used: it sets the
 * grid rect, prepares the property and resets every cell to kDefaultValue. MapBounds and
 * Initialize lay out the grid again from level areas, and the capsule and rectangle modifiers test
 * the centre of every cell.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Grid;
using Carbon.Core.Grid.CellEnumeration;
using Carbon.Core.Grid.Extensions;
using Carbon.Core.Numerics;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    /// <summary>
    ///     Contains a 2D grid of values.
    /// </summary>
    public class InfluenceMap<T> : InfluenceMapBase where T : struct, IEquatable<T>
    {
        /// <summary>
        /// Receives the map, the cell and the cell's current value, and returns the value that is
        /// written back to that cell.
        /// </summary>
        public delegate T CellValueModifier(InfluenceMap<T> map, GridCellID cell, T originalValue);
        public delegate Number<T> CellValueOperator(Number<T> a, Number<T> b);

        /// <summary>
        /// Set in the static constructor from a default Number&lt;T&gt;. Cleared cells hold this
        /// value, and Initialise treats a requested max equal to it as "no max given".
        /// </summary>
        static readonly T kDefaultValue;
        static readonly int kExpectedCapactity;

        Name name;
        GridRect gridRect;

        public override Name Name
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return name; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { name = value; }
        }

        public override GridRect GridRect
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return gridRect; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected set
            {
                gridRect = value;
            }
        }

        /// <summary>
        /// Constructed with kDefaultValue as its default value.
        /// </summary>
        public readonly Grid2SparseProperty<Number<T>> GridProperty;

        public ushort Columns => gridRect.Columns;
        public ushort Rows => gridRect.Rows;
        /// <summary>
        /// Only the cell width is used, and GetCellIDForVector divides both axes by it, so cells
        /// are treated as square.
        /// </summary>
        public Real CellSize => gridRect.CellWidth;

        public static readonly CellValueOperator sMax;
        public static readonly CellValueOperator sMin;
        public static readonly CellValueOperator sAdd;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public InfluenceMap()
        {
            GridProperty = new Grid2SparseProperty<Number<T>>(kDefaultValue);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public InfluenceMap(Name name, ushort columns, ushort rows, Real cellSize, Vector2 anchorCorner, T initialMaxValue = default(T))
            : this()
        {
            Initialise(name, columns, rows, cellSize, anchorCorner, initialMaxValue);
        }

        #region Initialisation

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialise(Name name, GridRect gridRect, T initialMaxValue = default(T))
        {
            // A requested max equal to kDefaultValue is replaced by OnePointZero, so passing no
            // max, or a max equal to the default, gives a max of one.
            if (initialMaxValue.Equals(kDefaultValue))
            {
                initialMaxValue = Number<T>.OnePointZero;
            }

            this.name = name;
            this.gridRect = gridRect;

            GridProperty.Initialise(kExpectedCapactity, (Number<T>)initialMaxValue, 127);
            GridProperty.AssignGridRect(this.gridRect);
            // Clear runs last, so every cell of the newly assigned rect starts at kDefaultValue.
            Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialise(Name name, ushort columns, ushort rows, Real cellSize, Vector2 anchorCorner, T initialMaxValue = default(T))
        {
            Initialise(name, new GridRect(columns, rows, cellSize, anchorCorner), initialMaxValue);
        }
        #endregion

        #region State Operations

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CopyFrom(InfluenceMap<T> other)
        {
            Debug.Assert(Columns == other.Columns && Rows == other.Rows,
                                  $"InfluenceMap dimension mismatch! Source: {Columns}x{Rows}, Dest: {other.Columns}x{other.Rows}");

            // Walks this map's cells and reads the same cell IDs from the other map, which is why
            // the two sizes are expected to match.
            var it = GridProperty.GetFullGridIterator();

            while (it.MoveNext())
            {
                var cell = it.Current;
                var v = other.GetValue(cell);
                SetValue(cell, v);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ModifyValues<TIterator>(TIterator it, CellValueModifier modifyFunc) where TIterator : IEnumerator<GridCellID>
        {
            // Each cell is read, modified and written before the iterator moves on. Any cell the
            // iterator yields outside the grid is dropped by SetValue.
            while (it.MoveNext()) {
                var cell = it.Current;

                var original = GetValue(cell);
                var updated = modifyFunc(this, cell, original);

                SetValue(cell, updated);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Number<T> AggregateValues<TIterator>(TIterator it, CellValueOperator aggregateFunc, T initialValue) where TIterator : IEnumerator<GridCellID>
        {
            // Folds left from initialValue. An empty iterator returns initialValue, and summing
            // cells 1, 2 and 3 from 0 gives 6.
            var aggregated = new Number<T>(initialValue);

            while (it.MoveNext())
            {
                var cell = it.Current;
                var value = GetValue(cell);

                aggregated = aggregateFunc(aggregated, value);
            }

            return aggregated;
        }
        #endregion

        #region Cell Value Operations

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Number<T> SumValuesInRect(Rect rect)
        {
            var it = GetRectIterator(rect);
            var aggregated = AggregateValues(it, sAdd, default(T));

            return aggregated;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Number<T> MaxValueInRect(Rect rect)
        {
            var it = GetRectIterator(rect);
            // The fold starts at kDefaultValue, so the result is never below it, even when every
            // cell in the rect is lower.
            var aggregated = AggregateValues(it, sMax, kDefaultValue);

            return aggregated;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Number<T> MinValueInRect(Rect rect)
        {
            var it = GetRectIterator(rect);
            // The fold starts at MaxPositiveValue, so an empty region returns MaxPositiveValue.
            var aggregated = AggregateValues(it, sMin, Number<T>.MaxPositiveValue);

            return aggregated;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ModifyValueInRect(Rect rect, CellValueModifier modifyFunc)
        {
            var it = GetRectIterator(rect);
            ModifyValues(it, modifyFunc);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Number<T> SumValuesInRadius(Vector2 point, Real radius)
        {
            var it = GetCircleIterator(point, radius);
            var aggregated = AggregateValues(it, sAdd, default(T));

            return aggregated;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Number<T> MaxValueInRadius(Vector2 point, Real radius)
        {
            var it = GetCircleIterator(point, radius);
            var aggregated = AggregateValues(it, sMax, kDefaultValue);

            return aggregated;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Number<T> MinValueInRadius(Vector2 point, Real radius)
        {
            var it = GetCircleIterator(point, radius);
            var aggregated = AggregateValues(it, sMin, Number<T>.MaxPositiveValue);

            return aggregated;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ModifyValuesInRadius(Vector2 point, Real radius, CellValueModifier modifyFunc)
        {
            var it = GetCircleIterator(point, radius);
            ModifyValues(it, modifyFunc);
        }
        #endregion
        #region Full Grid Operations

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Number<T> SumOfAllValues()
        {
            var it = GridProperty.GetFullGridIterator();
            var aggregated = AggregateValues(it, sAdd, default(T));

            return aggregated;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Number<T> MaxOfAllValues()
        {
            var it = GridProperty.GetFullGridIterator();
            var aggregated = AggregateValues(it, sMax, kDefaultValue);

            return aggregated;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Number<T> MinOfAllValues()
        {
            var it = GridProperty.GetFullGridIterator();
            var aggregated = AggregateValues(it, sMin, Number<T>.MaxPositiveValue);

            return aggregated;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ModifyAllValues(CellValueModifier modifyFunc)
        {
            var it = GridProperty.GetFullGridIterator();
            ModifyValues(it, modifyFunc);
        }
        #endregion
        #region Single Value Operations

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ModifyValue(Vector2 point, CellValueModifier modifyFunc)
        {
            // GetCellIDForVector clamps the point, so a point off the grid resolves to an edge
            // cell. The following assert reports this only in debug builds.
            var cellID = GetCellIDForVector(point);

            Debug.Assert(GridRect.Contains(point), "Point is not within the Grid");

            ModifyValue(cellID, modifyFunc);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ModifyValue(GridCellID cellID, CellValueModifier modifyFunc)
        {
            var original = GetValue(cellID);
            var updated = modifyFunc(this, cellID, original);

            SetValue(cellID, updated);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Number<T> GetValue(Vector2 point)
        {
            var cellID = GetCellIDForVector(point);

            Debug.Assert(GridRect.Contains(point), "Point is not within the Grid");

            return GetValue(cellID);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Number<T> GetValue(GridCellID cellID)
        {
            return GridProperty[cellID];
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetValue(GridCellID cellID, Number<T> value)
        {
            // Writes outside the grid are logged and ignored rather than thrown. Every modify and
            // clear path goes through this check.
            if (!GridProperty.IsWithinGrid(cellID)) {
                Debug.WriteLine($"Attempting to set influence map value outside the grid bounds {gridRect} at {cellID}");
                return;
            }

            GridProperty.SetValue(cellID, value);
        }
        #endregion
        #region ClearAllValues

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Clear()
        {
            var it = GridProperty.GetFullGridIterator();
            // Resets every cell to kDefaultValue, one cell at a time, through the full-grid
            // iterator.
            ModifyValues(it, (map, cell, origin) => kDefaultValue);
        }
        #endregion
        #region CellIter

        [MethodImpl(MethodImplOptions.NoInlining)]
        private PartialGridIterator GetRectIterator(Rect rect)
        {
            // The cell range comes from the rect's centre and size, normalised against this grid.
            var cellRect = GridRect.NormalizeCellRect(rect.Center, rect.Size);
            var cellIter = new PartialGridIterator(Columns, Rows, cellRect);
            return cellIter;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private GridCircleIterator GetCircleIterator(Vector2 point, Real radius)
        {
            // The centre cell is found by clamped lookup, and the radius stays in world units,
            // with CellSize telling the iterator how many cells it spans.
            var cellID  = GetCellIDForVector(point);
            var cellIter = new GridCircleIterator(Columns, Rows, radius, CellSize, cellID);
            return cellIter;
        }
        #endregion
        #region GetCellIDForVector
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GridCellID GetCellIDForVector(Vector2 point)
        {
            // Calculate the point's position within the grid, relative to the origin
            var diffToOrigin = GridRect.GetPointInLocalSpace(point);

            // The point is scaled into cell units and clamped to the grid. With CellSize 2, a
            // local point (6, 2) gives column 3 and row 1. With 10 columns, a local point (40, 2)
            // clamps to column 9.
            var xFactorInt = (int)(diffToOrigin.X / CellSize);
            var yFactorInt = (int)(diffToOrigin.Y / CellSize);

            var column = Numbers.Clamp(xFactorInt, 0, Columns - 1);
            var row = Numbers.Clamp(yFactorInt, 0, Rows - 1);

            return new GridCellID((ushort) column, (ushort) row);
        }

        #endregion

        #region Teams, influences and whole-map passes

        /// <summary>
        /// A map for the given number of teams (a team's values are kept apart by the caller).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public InfluenceMap(int teamCount)
            : this()
        {
            // Only this constructor sets TeamCount; the other constructors leave it at 0.
            TeamCount = teamCount;
        }

        public int TeamCount { [MethodImpl(MethodImplOptions.NoInlining)] get; }

        /// <summary>
        /// Where the map's owner stands; the map's sources move with it.
        /// </summary>
        public Vector2 Position { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// How many times the map's cells were laid out anew.
        /// </summary>
        public int Version { [MethodImpl(MethodImplOptions.NoInlining)] get; private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void MapChanged()
        {
            // Version changes only through this call.
            ++Version;
        }

        /// <summary>
        /// Runs the modifier on every cell's value.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ForEachCellValue(CellValueModifier modifyFunc)
        {
            // Does nothing while GridRect is null, for example before any Initialise.
            if (GridRect != null)
            {
                ModifyAllValues(modifyFunc);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ForEachCell(CellValueModifier modifyFunc)
        {
            ForEachCellValue(modifyFunc);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void IncreaseValue(GridCellID cellID, CellValueModifier modifyFunc)
        {
            ModifyValue(cellID, modifyFunc);
        }

        /// <summary>
        /// The sources that spread influence on the map, by their key.
        /// </summary>
        private readonly Dictionary<int, InfluenceMapInfluence> mInfluences = new Dictionary<int, InfluenceMapInfluence>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ForEachInfluence(Action<int, InfluenceMapInfluence> action)
        {
            // The action must not add or remove influences, because changing a Dictionary while
            // enumerating it throws.
            foreach (KeyValuePair<int, InfluenceMapInfluence> influence in mInfluences)
            {
                action(influence.Key, influence.Value);
            }
        }

        /// <summary>
        /// What a map's behaviour is updated with: the entity the map belongs to and its team.
        /// </summary>
        public readonly struct BehaviourContext
        {
            public readonly Carbon.Core.Entities.Entity<Sim> Entity;
            public readonly Team<Sim> Team;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public BehaviourContext(Carbon.Core.Entities.Entity<Sim> entity, Team<Sim> team)
            {
                Entity = entity;
                Team = team;
            }
        }
        #endregion

        #region Play area, neighbours and bounds

        /// <summary>
        /// The grid's cells as a cell rect from (0, 0) to (Columns, Rows).
        /// </summary>
        public IntRect Bounds
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new IntRect(0, 0, Columns, Rows); }
        }

        public int CellCount
        {
            // The two ushort operands are promoted to int before they are multiplied.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return Columns * Rows; }
        }

        /// <summary>
        /// The indexer is read-only, so writes must go through SetValue or TrySetValue, which apply
        /// the bounds and filter rules.
        /// </summary>
        public Number<T> this[GridCellID cellID]
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue(cellID); }
        }

        /// <summary>
        /// Level cells per map cell, and the map cell's edge length in level units.
        /// </summary>
        public int Scale { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; } = 1;

        public int GridCellSize { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; } = 1;

        public IntVector2 PlayAreaOffset { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        public T MaxValue { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// The level area the map covers; setting it lays the map's cells of GridCellSize over it,
        /// anchored at its first corner, and clears them.
        /// </summary>
        public IntRect MapBounds
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mMapBounds; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // The setter reads GridCellSize and MaxValue, so set those first. A cell size
                // below 1 becomes 1, and integer division drops any remainder: width 100 with
                // GridCellSize 8 gives 12 columns covering 96 units. The map keeps its current
                // name, and Initialise clears every cell.
                mMapBounds = value;
                int cellSize = System.Math.Max(GridCellSize, 1);
                Initialise(name, new GridRect((ushort)(value.Width / cellSize), (ushort)(value.Height / cellSize), cellSize, new Vector2(value.P1.X, value.P1.Y)), MaxValue);
            }
        }
        private IntRect mMapBounds;

        /// <summary>
        /// Which cells hold values: a write to a cell the filter rejects is dropped by TrySetValue.
        /// </summary>
        public delegate bool CellFilter(int column, int row, Vector2 cellCentre);

        private CellFilter mCellFilter;

        public Real InfluenceRadius { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        public CellSplitMode SplitMode { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        /// <summary>
        /// Lays cellCount cells over the play area (cells square, sized by the area's width), with
        /// the influence radius, the split mode of cells the area's edge cuts and the filter of the
        /// cells that hold values.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize(IntRect playArea, Vector2Int cellCount, CellSplitMode splitMode, Real radius, CellFilter cellFilter, Name name)
        {
            // Counts below 1 become 1. The row count comes straight from cellCount.Y and uses the
            // same cellSize taken from the width, so the area's height does not change the layout.
            int columns = System.Math.Max(cellCount.X, 1);
            int rows = System.Math.Max(cellCount.Y, 1);
            Real cellSize = (Real)playArea.Width / columns;
            // In Permissive mode, an extra column is added when columns times cellSize falls short
            // of the width, so cells that the area's edge cuts are still covered.
            if (splitMode == CellSplitMode.Permissive && cellSize * columns < playArea.Width)
            {
                ++columns;
            }
            // A width of zero or less falls back to a cell size of one. No max is passed here, so
            // Initialise uses OnePointZero.
            Initialise(name, new GridRect((ushort)columns, (ushort)rows, cellSize > 0 ? cellSize : Real.One, new Vector2(playArea.P1.X, playArea.P1.Y)));
            PlayAreaOffset = playArea.P1;
            InfluenceRadius = radius;
            SplitMode = splitMode;
            // The filter is applied only by TrySetValue; SetValue and the modify paths write
            // without consulting it.
            mCellFilter = cellFilter;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryGetValue(GridCellID cellID, out T value)
        {
            // The returned flag, not the value, tells whether the cell lies inside the grid.
            value = GetValue(cellID).Value;
            return GridProperty.IsWithinGrid(cellID);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TrySetValue(GridCellID cellID, T value)
        {
            if (!GridProperty.IsWithinGrid(cellID))
            {
                return false;
            }
            // The filter receives the cell's column, row and world centre, and the write happens
            // only if both this check and the bounds check pass.
            if (mCellFilter != null && !mCellFilter(cellID.X, cellID.Y, GetCellWorldPosition(cellID)))
            {
                return false;
            }
            SetValue(cellID, value);
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Vector2 GetCellWorldPosition(GridCellID cellID)
        {
            return GridRect.GetCellCenterPosition(cellID);
        }

        /// <summary>
        /// Steps a cell index along its row, then to the start of the next row.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetNextIterateElement(ref GridCellID cellID)
        {
            // At the last column, the index wraps to column 0 of the next row: with 4 columns, (3,
            // 2) becomes (0, 3). After the last row, Y equals Rows, which is off the grid, so
            // callers must stop there.
            cellID = cellID.X + 1 < Columns ? new GridCellID(cellID.X + 1, cellID.Y) : new GridCellID(0, cellID.Y + 1);
        }

        /// <summary>
        /// The neighbour of a cell in the direction of the neighbour index; invalid off the grid.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GridIndexAndOffset AddLocalNeighbourIndex(GridCellID cellID, int neighbourIndex)
        {
            GridCellID neighbour = cellID.GetNeighborCell((GridCellNeighbour)neighbourIndex);
            // The neighbour is always returned, and its flag tells whether it lies inside the
            // grid.
            return new GridIndexAndOffset(neighbour, GridProperty.IsWithinGrid(neighbour));
        }

        /// <summary>
        /// Modifies the cells within radiusCells cells of the point.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ModifyCellValuesInCircle(Vector2 origin, int radiusCells, CellValueModifier modifyFunc)
        {
            // The cell count is turned into a world radius: with CellSize 2 and radiusCells 3, the
            // radius is 6.
            ModifyValuesInRadius(origin, CellSize * radiusCells, modifyFunc);
        }

        /// <summary>
        /// Modifies the cells of a capsule: a segment of the given length from the point along the
        /// direction turned by the angle, widened by the radius on every side.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ModifyCellValuesInCapsule(Vector2 origin, Vector2 direction, Real length, AngleRadians angle, Real radius, CellValueModifier modifyFunc)
        {
            // The segment runs along the normalised direction, rotated by the angle and scaled by
            // the length.
            Vector2 end = origin + Vector2.Rotate(direction.Normalized, angle.Value) * length;
            Vector2 segment = end - origin;
            Real segmentLengthSquared = segment.SqrMagnitude;
            ModifyAllValues((map, cell, value) =>
            {
                Vector2 centre = GetCellWorldPosition(cell);
                // Each cell centre is projected onto the segment, and t is clamped to [0, 1] so
                // the nearest point stays between the two ends. A zero-length segment gives t = 0,
                // which leaves a disc around the origin.
                Real t = segmentLengthSquared > 0 ? Vector2.Dot(centre - origin, segment) / segmentLengthSquared : Real.Zero;
                t = t < 0 ? Real.Zero : (t > 1 ? Real.One : t);
                Vector2 closest = origin + segment * t;
                // Squared distances avoid a square root. With origin (0, 0), segment (10, 0) and
                // centre (4, 3): t is 0.4, the closest point is (4, 0) and the squared distance is
                // 9, so a radius of 3 includes the cell. Cells outside the capsule keep their
                // value, and every cell of the grid is visited.
                return (centre - closest).SqrMagnitude <= radius * radius ? modifyFunc(map, cell, value) : value;
            });
        }

        /// <summary>
        /// Modifies the cells of a rectangle centred on the point, of the given extents (grown by
        /// one cell of cellSize) and turned by the angle.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ModifyCellValuesInRectangle(Vector2 origin, Vector2 cellSize, Vector2 extents, AngleRadians angle, CellValueModifier modifyFunc)
        {
            // Each half extent grows by one cell size: extents (4, 2) with cellSize (1, 1) give
            // half sizes 3 and 2.
            Real halfWidth = extents.X / 2 + cellSize.X;
            Real halfHeight = extents.Y / 2 + cellSize.Y;
            ModifyAllValues((map, cell, value) =>
            {
                // Cell centres are rotated by the negative angle into the rectangle's own axes, so
                // the inside test becomes two absolute-value comparisons.
                Vector2 local = Vector2.Rotate(GetCellWorldPosition(cell) - origin, -angle.Value);
                return Real.Abs(local.X) <= halfWidth && Real.Abs(local.Y) <= halfHeight ? modifyFunc(map, cell, value) : value;
            });
        }
        #endregion
        #region Static Constructor

        [MethodImpl(MethodImplOptions.NoInlining)]
        static InfluenceMap()
        {
            kDefaultValue = new Number<T>().Value;
            kExpectedCapactity = 0;
            // On equal values, sMax and sMin return b, the value of the cell being folded in.
            sMax = (a, b) => {
                if (a.Value.GreaterThan(b.Value)) {
                    return a;
                }
                return b;
            };

            sMin = (a, b) => {
                if (a.Value.LessThan(b.Value)) {
                    return a;
                }
                return b;
            };

            sAdd = (a, b) => a + b;
        }
        #endregion
    }
}
