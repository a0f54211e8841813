/*
 * Names the spline an entity should follow, defaulting to the unspecified spline ID until the
 * blueprint data sets one.
 */
using Carbon.Core;
using Carbon.Core.Data;
using LitJson;
using Carbon.Attributes;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class SplineFollowingAttributes : EntityBlueprintElement
    {
        [PropertyMetadata(true, "SplineID", "Spline Following", "The spline this entity is supposed to follow.")]
        public SplineID Spline { get; set; } = SplineID.Unspecified;

        public SplineFollowingAttributes() { }

    }
}
