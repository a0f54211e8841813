/*
 * Declares the placement settings that an anchor entity's blueprint element carries for whatever
 * is built on top of it: rotation matching, linked destruction, and the diplomacy state required
 * toward the builder of the entity on top.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Simulation.Data;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class AnchorGridAttributes : EntityBlueprintElement 
    {
        /// <summary>
        /// Chains to the base constructor only, so the two flags start false and
        /// DiplomacyToAttached starts at its enum's zero value until they are set.
        /// </summary>
        public AnchorGridAttributes() : base()
        {
        }

        [PropertyMetadata(true, "Match Rotation", "Placement System", "If true, the rotation of the anchor will be applied to the entity on top")]
        public bool MatchRotation { get; set; }

        [PropertyMetadata(true, "Link destruction", "Placement System", "If on, when destroying the entity on top of this anchor, this entity will also be destroyed.")]
        public bool LinkDestruction { get; set; }

        [PropertyMetadata(true, "Diplomacy to attached", "Placement System", "The diplomacy relation the anchor must have towards the builder of the entity on top.")]
        public DiplomacyState DiplomacyToAttached { get; set; }
    }
}
