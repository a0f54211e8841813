// Stands in for the absent engine: a rectangle in whole units, from corner P1 (inclusive) to corner P2.
using Carbon.Core.Numerics.Q64;

namespace Carbon.Core.Grid
{
    public struct IntRect
    {
        public IntVector2 P1;
        public IntVector2 P2;

        public IntRect(int x1, int y1, int x2, int y2)
        {
            P1 = new IntVector2(x1, y1);
            P2 = new IntVector2(x2, y2);
        }

        public int Width => P2.X - P1.X;
        public int Height => P2.Y - P1.Y;

        public static implicit operator Rect(IntRect value) => Rect.Create(value.P1, value.P2);
    }
}
