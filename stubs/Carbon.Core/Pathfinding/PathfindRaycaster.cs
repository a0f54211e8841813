// Stands in for the absent engine: casts a segment over a pathfinding grid and reports the first blocked
// cell that it crosses.
using Carbon.Core.Grid;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Core.Pathfinding
{
    public sealed class PathfindRaycaster
    {
        private readonly PathfindingGridLayer mLayer;

        public PathfindRaycaster(PathfindingGridLayer layer)
        {
            mLayer = layer;
        }

        public bool NonPassableGrid { get; private set; }

        // None when the last cast crossed no blocked cell.
        public GridCellID FirstBlockedCell { get; private set; } = GridCellID.None;

        // Visits the cells that the segment crosses, in order from start to end; where it passes exactly
        // through a corner, the cell beside it along X comes first.
        public void Cast(Vector2 start, Vector2 end)
        {
            GridRect rect = mLayer.GridRect;
            Vector2 from = rect.GetPointInLocalSpace(start);
            Vector2 to = rect.GetPointInLocalSpace(end);
            Real sx = from.X / rect.CellWidth;
            Real sy = from.Y / rect.CellWidth;
            Real ex = to.X / rect.CellWidth;
            Real ey = to.Y / rect.CellWidth;
            int x = GridRect.FloorToInt(sx);
            int y = GridRect.FloorToInt(sy);
            int endX = GridRect.FloorToInt(ex);
            int endY = GridRect.FloorToInt(ey);
            int stepX = endX > x ? 1 : -1;
            int stepY = endY > y ? 1 : -1;
            int stepsX = System.Math.Abs(endX - x);
            int stepsY = System.Math.Abs(endY - y);
            Real lengthX = stepX > 0 ? ex - sx : sx - ex;
            Real lengthY = stepY > 0 ? ey - sy : sy - ey;
            // Distance along each axis to the next cell boundary.
            Real nextX = stepX > 0 ? (Real)(x + 1) - sx : sx - (Real)x;
            Real nextY = stepY > 0 ? (Real)(y + 1) - sy : sy - (Real)y;

            NonPassableGrid = false;
            FirstBlockedCell = GridCellID.None;
            if (Check(x, y))
            {
                return;
            }
            while (stepsX > 0 || stepsY > 0)
            {
                // The boundary reached first along the segment: nextX / lengthX against nextY / lengthY.
                if (stepsY == 0 || (stepsX > 0 && nextX * lengthY <= nextY * lengthX))
                {
                    x += stepX;
                    nextX = nextX + Real.One;
                    stepsX -= 1;
                }
                else
                {
                    y += stepY;
                    nextY = nextY + Real.One;
                    stepsY -= 1;
                }
                if (Check(x, y))
                {
                    return;
                }
            }
        }

        private bool Check(int x, int y)
        {
            var cell = new GridCellID(x, y);
            if (!mLayer.IsBlocked(cell))
            {
                return false;
            }
            NonPassableGrid = true;
            FirstBlockedCell = cell;
            return true;
        }
    }
}
