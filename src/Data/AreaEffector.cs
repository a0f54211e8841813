/*
 * Defines ring, cone and rectangle area shapes as editable attribute types derived from AreaBase.
 * Each one reports a bounding-circle radius and whether it covers any area. Each area test looks
 * only at the dimensions named in its own code.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Numerics;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Serialization;
using Carbon.Core.Utility;
using LitJson;
using Carbon.Attributes;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class AreaRingAttributes : AreaBase
    {
        [PropertyMetadata(true, "Inner Radius", "Radius", "Inside Radius")]
        public Real InnerRadius { get; set; } = Real.Zero;

        [PropertyMetadata(true, "Outer Radius", "Radius", "Outside Radius")]
        public Real OuterRadius { get; set; } = Real.Zero;
        
        public override Real GetBoundingCircleRadius()
        {
            // The inner radius plays no part in the bound, because the outer edge alone limits the
            // ring.
            return OuterRadius;
        }

        public override bool HasArea()
        {
            // Only the outer radius is checked, so a ring whose inner radius equals or exceeds the
            // outer still reports area.
            return Real.Zero < OuterRadius;
        }
    }

    [AttributeType]
    public sealed class AreaConeAttributes : AreaBase
    {
        [PropertyMetadata(true, "Length", "Length", "Length of cone.")]
        public Real Length { get; set; } = Real.Zero;

        [PropertyMetadata(true, "Angle", "Angle", "The width (an angle, in degrees) of the cone.")]
        public Real AngleInDegrees { get; set; } = Real.Zero;
        [JsonIgnore(JsonIgnore.TargetFlags.Edit | JsonIgnore.TargetFlags.DiskSerialization)]
        public Real AngleInRadians => AngleInDegrees * Real.OneDegree;

        public override Real GetBoundingCircleRadius()
        {
            // The cone's length bounds it whatever its angle, and a zero angle still counts as
            // having area when the length is positive.
            return Length;
        }

        public override bool HasArea()
        {
            return Real.Zero < Length;
        }
    }

    [AttributeType]
    public sealed class AreaRectAttributes : AreaBase
    {
        [PropertyMetadata(true, "Length", "Length", "Length of rect")]
        public Real Length { get; set; } = Real.Zero;

        [PropertyMetadata(true, "Width", "Width", "Width of the rect.")]
        public Real Width { get; set; } = Real.Zero;

        [PropertyMetadata(true, "Local Offset X", "Offset", "The local offset for the X axis. It is based on the facing direction")]
        public LocalOffsetX LocalOffsetX { get; set; } = 0;

        [PropertyMetadata(true, "Local Offset Y", "Offset", "The local offset for the Y axis. It is based on the facing direction")]
        public LocalOffsetY LocalOffsetY { get; set; } = 0;

        public override Real GetBoundingCircleRadius()
        {
            // The bound is the diagonal: for Length 3 and Width 4 it gives sqrt(9 + 16) = 5. The
            // local offsets are not included.
            return Real.Sqrt1( Length * Length + Width * Width );
        }

        public override bool HasArea()
        {
            // Both sides must be strictly positive, so a zero or negative length or width yields
            // no area.
            return Real.Zero < Length && Real.Zero < Width;
        }

    }
}
