using System.Runtime.CompilerServices;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    /// <summary>
    /// A point of a target's area and the angle the area is turned by there (a rectangular area's
    /// long side follows it).
    /// </summary>
    public sealed class TargetAreaPoint
    {
        public Vector2 Position;

        public AngleRadians AngleRadians;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TargetAreaPoint(Vector2 position, AngleRadians angleRadians)
        {
            Position = position;
            AngleRadians = angleRadians;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static explicit operator Vector2(TargetAreaPoint point)
        {
            return point.Position;
        }
    }
}
