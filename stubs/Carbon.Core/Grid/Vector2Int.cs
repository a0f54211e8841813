// Stands in for the absent engine: a pair of whole numbers (a cell count or cell coordinate), and how a
// grid laid over an area treats the cells the area's edge cuts.
namespace Carbon.Core.Grid
{
    public readonly struct Vector2Int
    {
        public readonly int X;
        public readonly int Y;

        public Vector2Int(int x, int y)
        {
            X = x;
            Y = y;
        }
    }

    public enum CellSplitMode
    {
        // A cell the edge cuts is left out.
        Strict,
        // A cell the edge cuts is kept.
        Permissive,
    }
}
