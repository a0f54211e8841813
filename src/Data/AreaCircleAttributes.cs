/*
 * Describes a circular area by one radius, which is also its bounding-circle radius; the area
 * counts as present only when that radius is strictly positive.
 */
using LitJson;
using Carbon.Core;
using Carbon.Core.Numerics.Q64;
using Carbon.Attributes;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class AreaCircleAttributes : AreaBase
    {
        [PropertyMetadata(true, "Radius", "Radius", "Radius of the circle")]
        public Real Radius { get; set; }

        public override Real GetBoundingCircleRadius()
        {
            return Radius;
        }

        public override bool HasArea()
        {
            return Real.Zero < Radius;
        }
    }
}
