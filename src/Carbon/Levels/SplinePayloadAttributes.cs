/*
 * Data for a decal laid along a spline: decal settings, height, width, UV swap and angle
 * tolerance.
 */
using Carbon.Core.Numerics.Q64;

namespace Carbon.Levels
{
    public sealed class SplinePayloadAttributes
    {
        public DecalObjectAttributes DecalAttributes;
        public Real Height;
        public Real Width;
        public bool SwapUVs;
        public Real AngleToleranceInRadians;
    }
}
