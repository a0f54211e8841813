using Carbon.Attributes;
using Carbon.Core;

namespace Carbon.Simulation.Data
{
    /// <summary>
    /// Structure to hold information about an entity variant, including the base blueprint, the variant blueprint,
    /// the entity producing ability (e.g. BuildAbility) and associated button Id (if any), if the variant is actually different from the base.
    /// </summary>
    public sealed class EntityVariantDescriptor
    {
        /// <summary>
        /// Blueprint that VariantBlueprint stands in for.
        /// </summary>
        public Reference<EntityBlueprint> OriginalBlueprint;

        public Reference<EntityBlueprint> VariantBlueprint;

        /// <summary>
        /// Ability that produces the entity, and its button, used to find where the variant
        /// appears.
        /// </summary>
        public Suid EntityProducingAbilityID;

        public Suid EntityProducingAbilityButtonID;

        public string VariantDescription;
    }
}
