// Stands in for the absent engine: a pair of integers, a cell or offset counted in whole units.
using Carbon.Core.Numerics.Q64;

namespace Carbon.Core.Grid
{
    public struct IntVector2
    {
        public int X;
        public int Y;

        public IntVector2(int x, int y)
        {
            X = x;
            Y = y;
        }

        public static implicit operator Vector2(IntVector2 value) => new Vector2(value.X, value.Y);
    }
}
