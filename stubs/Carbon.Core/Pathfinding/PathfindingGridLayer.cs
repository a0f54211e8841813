// Stands in for the absent engine: which cells of the map block one kind of mover; finds free cells and
// shortest paths around the blocked ones.
using System.Collections.Generic;
using Carbon.Core.Collections;
using Carbon.Core.Grid;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Core.Pathfinding
{
    public sealed class PathfindingGridLayer
    {
        private const int kStraightCost = 10;
        private const int kDiagonalCost = 14;

        private readonly bool[] mBlocked;

        public readonly GridRect GridRect;
        public readonly VGGapLayer Gaps = new VGGapLayer();

        public PathfindingGridLayer(GridRect gridRect)
        {
            GridRect = gridRect;
            mBlocked = new bool[gridRect.Columns * gridRect.Rows];
        }

        // Cells off the grid count as blocked.
        // The smallest rect of the layer's cells that holds every point (none: the empty rect).
        public GridRect GetGridRectEncompassingPoints(System.Func<int, Vector2> point, int count)
        {
            if (count <= 0)
            {
                return GridRect.Empty;
            }
            Vector2 min = point(0);
            Vector2 max = min;
            for (int i = 1; i < count; ++i)
            {
                Vector2 p = point(i);
                min = new Vector2(Real.Min(min.X, p.X), Real.Min(min.Y, p.Y));
                max = new Vector2(Real.Max(max.X, p.X), Real.Max(max.Y, p.Y));
            }
            return RectOfCells(min, max);
        }

        // The rect grown by the radius on every side, in whole cells of the layer.
        public void EnlargeRect(ref GridRect rect, Real radius)
        {
            Vector2 grow = new Vector2(radius, radius);
            rect = RectOfCells(rect.AnchorCorner - grow, rect.AnchorCorner + new Vector2(rect.RightExtent, rect.TopExtent) + grow);
        }

        private GridRect RectOfCells(Vector2 min, Vector2 max)
        {
            Real width = GridRect.CellWidth;
            Vector2 local = min - GridRect.AnchorCorner;
            int firstColumn = (int)(local.X / width);
            int firstRow = (int)(local.Y / width);
            Vector2 far = max - GridRect.AnchorCorner;
            int lastColumn = (int)(far.X / width);
            int lastRow = (int)(far.Y / width);
            Vector2 corner = GridRect.AnchorCorner + new Vector2(width * firstColumn, width * firstRow);
            return new GridRect((ushort)(lastColumn - firstColumn + 1), (ushort)(lastRow - firstRow + 1), width, corner);
        }

        public bool IsBlocked(GridCellID cell) => !GridRect.IsValidCell(cell) || mBlocked[IndexOf(cell)];

        public void SetBlocked(GridCellID cell, bool blocked) => mBlocked[IndexOf(cell)] = blocked;

        // From a point in the given cell along the direction: the point where the line crosses into the next
        // cell (the cell moves on to it), and whether the walkable line ends there (that cell is blocked or off
        // the grid, or the direction is none).
        public Vector2 GetNextPointAlongLine(Vector2 point, Vector2 direction, ref GridCellID cell, out bool endOfLineReached)
        {
            if (direction.X == Real.Zero && direction.Y == Real.Zero)
            {
                endOfLineReached = true;
                return point;
            }

            Rect cellRect = GridRect.NormalizeCellRect(cell);
            Real toX = direction.X > Real.Zero ? (cellRect.Max.X - point.X) / direction.X
                : direction.X < Real.Zero ? (cellRect.Min.X - point.X) / direction.X : Real.MaxValue;
            Real toY = direction.Y > Real.Zero ? (cellRect.Max.Y - point.Y) / direction.Y
                : direction.Y < Real.Zero ? (cellRect.Min.Y - point.Y) / direction.Y : Real.MaxValue;

            Vector2 next;
            if (toX <= toY)
            {
                next = point + direction * toX;
                cell = new GridCellID(cell.X + (direction.X > Real.Zero ? 1 : -1), cell.Y);
            }
            else
            {
                next = point + direction * toY;
                cell = new GridCellID(cell.X, cell.Y + (direction.Y > Real.Zero ? 1 : -1));
            }

            endOfLineReached = IsBlocked(cell);
            return next;
        }

        // The cell nearest to the given one, clamped onto the grid (by distance between centres; ties go to the lower row, then the
        // lower column) where a circle of the given radius at the cell's centre touches no blocked cell and
        // stays on the grid; None when there is no such cell.
        public GridCellID FindClosestNonBlockedCell(GridRect gridRect, GridCellID cell, Real radius)
        {
            int cx = System.Math.Clamp(cell.X, 0, GridRect.Columns - 1);
            int cy = System.Math.Clamp(cell.Y, 0, GridRect.Rows - 1);
            int reach = GridRect.FloorToInt(radius / gridRect.CellWidth + Real.One / 2);
            GridCellID best = GridCellID.None;
            long bestDistance = long.MaxValue;
            int maxRing = System.Math.Max(GridRect.Columns, GridRect.Rows);

            for (int ring = 0; ring <= maxRing && (long)ring * ring <= bestDistance; ++ring)
            {
                for (int y = cy - ring; y <= cy + ring; ++y)
                {
                    for (int x = cx - ring; x <= cx + ring; ++x)
                    {
                        if (System.Math.Max(System.Math.Abs(x - cx), System.Math.Abs(y - cy)) != ring)
                        {
                            continue;
                        }
                        long distance = (long)(x - cx) * (x - cx) + (long)(y - cy) * (y - cy);
                        if (distance < bestDistance && Fits(x, y, reach, radius / gridRect.CellWidth))
                        {
                            best = new GridCellID(x, y);
                            bestDistance = distance;
                        }
                    }
                }
            }
            return best;
        }

        // A* over the eight neighbours (no cutting past a blocked corner). Fills path with the centres of the
        // cells from start to goal; the cost counts 10 per straight and 14 per diagonal step.
        public FindPathResult FindPath(GridCellID start, GridCellID goal, Collection<PathNode> path)
        {
            path.Clear();
            if (IsBlocked(start) || IsBlocked(goal))
            {
                return new FindPathResult(false, 0);
            }

            int count = mBlocked.Length;
            var cost = new int[count];
            var parent = new int[count];
            var closed = new bool[count];
            for (int i = 0; i < count; ++i)
            {
                cost[i] = int.MaxValue;
                parent[i] = -1;
            }

            // Ties in estimated cost go to the node queued first, so the result does not depend on the heap.
            var open = new PriorityQueue<int, long>();
            long sequence = 0;
            int startIndex = IndexOf(start);
            int goalIndex = IndexOf(goal);
            cost[startIndex] = 0;
            open.Enqueue(startIndex, Heuristic(start, goal) * (1L << 32) + sequence++);

            while (open.TryDequeue(out int index, out _))
            {
                if (closed[index])
                {
                    continue;
                }
                closed[index] = true;
                if (index == goalIndex)
                {
                    break;
                }

                var cell = new GridCellID(index % GridRect.Columns, index / GridRect.Columns);
                for (int n = 0; n < 8; ++n)
                {
                    var direction = (GridCellNeighbour)n;
                    GridCellID next = cell.GetNeighborCell(direction);
                    if (IsBlocked(next))
                    {
                        continue;
                    }
                    bool diagonal = (n & 1) == 1;
                    if (diagonal && (IsBlocked(new GridCellID(next.X, cell.Y)) || IsBlocked(new GridCellID(cell.X, next.Y))))
                    {
                        continue;
                    }
                    int nextIndex = IndexOf(next);
                    int nextCost = cost[index] + (diagonal ? kDiagonalCost : kStraightCost);
                    if (closed[nextIndex] || nextCost >= cost[nextIndex])
                    {
                        continue;
                    }
                    cost[nextIndex] = nextCost;
                    parent[nextIndex] = index;
                    open.Enqueue(nextIndex, (nextCost + (long)Heuristic(next, goal)) * (1L << 32) + sequence++);
                }
            }

            if (!closed[goalIndex])
            {
                return new FindPathResult(false, 0);
            }

            var reversed = new List<int>();
            for (int i = goalIndex; i != -1; i = parent[i])
            {
                reversed.Add(i);
            }
            for (int i = reversed.Count - 1; i >= 0; --i)
            {
                var cell = new GridCellID(reversed[i] % GridRect.Columns, reversed[i] / GridRect.Columns);
                path.Add(new PathNode(GridRect.GetCellCenterPosition(cell)));
            }
            return new FindPathResult(true, cost[goalIndex]);
        }

        private bool Fits(int x, int y, int reach, Real radiusInCells)
        {
            Real radiusSquared = radiusInCells * radiusInCells;
            Real half = Real.One / 2;
            for (int dy = -reach; dy <= reach; ++dy)
            {
                for (int dx = -reach; dx <= reach; ++dx)
                {
                    // Distance from the centre to the nearest point of the neighbouring cell, in cell units.
                    Real gapX = dx == 0 ? Real.Zero : (Real)System.Math.Abs(dx) - half;
                    Real gapY = dy == 0 ? Real.Zero : (Real)System.Math.Abs(dy) - half;
                    if ((dx != 0 || dy != 0) && gapX * gapX + gapY * gapY >= radiusSquared)
                    {
                        continue;
                    }
                    if (IsBlocked(new GridCellID(x + dx, y + dy)))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        private static int Heuristic(GridCellID from, GridCellID to)
        {
            int dx = System.Math.Abs(from.X - to.X);
            int dy = System.Math.Abs(from.Y - to.Y);
            return kStraightCost * (dx + dy) + (kDiagonalCost - 2 * kStraightCost) * System.Math.Min(dx, dy);
        }

        private int IndexOf(GridCellID cell) => cell.Y * GridRect.Columns + cell.X;
    }
}
