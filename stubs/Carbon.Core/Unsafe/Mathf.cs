// Stands in for the absent engine: unclamped stepping and interpolation of fixed-point values.
using Carbon.Core.Numerics.Q64;

namespace Carbon.Core.Unsafe
{
    public static class Mathf
    {
        // Steps from toward to by at most maxDelta (a negative step moves away); no clamp past the ends.
        public static Real MoveTowardsUnclamped(Real from, Real to, Real maxDelta)
        {
            Real difference = to - from;
            if (Real.Abs(difference) <= maxDelta)
            {
                return to;
            }
            return from + (difference > Real.Zero ? maxDelta : -maxDelta);
        }

        public static Vector2 LerpUnclamped(Vector2 from, Vector2 to, Real t)
        {
            return from + (to - from) * t;
        }
    }
}
