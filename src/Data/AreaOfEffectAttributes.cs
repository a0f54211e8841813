/*
 * Holds the editable data for an area-of-effect target finder: a required area shape, a falloff
 * profile, a target cap and a scale for damage to friendly entities. Each property stores its
 * value through the inherited SetField. GetTargetFinderType names RTSAreaOfEffectTargetFinder as
 * the type to build and read this data.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Scripting.Lua;
using Carbon.Core.Numerics;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation;
using Carbon.Simulation.RTS;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public class AreaOfEffectAttributes : TargetFinderAttributesBase
    {
        private Reference<AreaBase> shape;
        /// <summary>
        /// Unlike Shape, this reference carries no RequiredReference attribute.
        /// </summary>
        private Reference<FalloffAttributes> falloff;
        /// <summary>
        /// Stored independently of maxTargetCount, so turning this on leaves the saved cap in
        /// place.
        /// </summary>
        private bool unlimitedTargetCount;
        /// <summary>
        /// The editor range allows 0 even while UnlimitedTargetCount is false.
        /// </summary>
        private int maxTargetCount;
        /// <summary>
        /// The empty constructor leaves this at the type's default value, because nothing here sets
        /// it.
        /// </summary>
        private Real friendlyDamageScaler;

        [RequiredReference]
        [PropertyMetadata(true, "Shape", "Area Of Effect", "Shape of the area of effect")]
        public Reference<AreaBase> Shape
        {
            get => shape;
            set => SetField(ref shape, value);
        }

        [PropertyMetadata(true, "Falloff Profile", "Falloff", "Falloff profile for the splash damage or healing applied by the area of effect")]
        public Reference<FalloffAttributes> Falloff
        {
            get => falloff;
            set => SetField(ref falloff, value);
        }

        [PropertyMetadata(true, "Has Unlimited Targets", "Targeting", "Whether or not the area of effect can hit unlimited targets.")]
        public bool UnlimitedTargetCount
        {
            get => unlimitedTargetCount;
            set => SetField(ref unlimitedTargetCount, value);
        }

        [ValueRange(MinValue = 0)]
        [PropertyMetadata(true, "Max Targets Count", "Targeting", "The maximum number of entities this area of effect can hit. Only used if the ability doesn't have unlimited targets.")]
        public int MaxTargetCount
        {
            get => maxTargetCount;
            set => SetField(ref maxTargetCount, value);
        }

        /// <summary>
        /// Scales damage the area of effect deals to the caster's own and friendly entities; heals
        /// are not scaled.
        /// </summary>
        [ValueRange(MinValue = 0)]
        [PropertyMetadata(true, "Friendly Damage Scaler", "Damage", "Scalar applied to the damage this area of effect deals to friendly entities and to the caster.")]
        public Real FriendlyDamageScaler
        {
            get => friendlyDamageScaler;
            set => SetField(ref friendlyDamageScaler, value);
        }

        public AreaOfEffectAttributes()
        {
        }

        /// <summary>
        /// Returns a type rather than an instance, so the caller decides when the finder is
        /// created.
        /// </summary>
        public override System.Type GetTargetFinderType()
        {
            return typeof(RTSAreaOfEffectTargetFinder);
        }
    }
}
