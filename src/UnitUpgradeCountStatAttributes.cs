/*
 * Configures a per-player stat with an entity filter and a list of tier techs, and creates a
 * UnitUpgradeCountStatUpdater that holds these settings.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    [AttributeType(false)]
    public sealed class UnitUpgradeCountStatAttributes : PerPlayerStatAttributesBase
    {
        #region Public Methods

        [PropertyMetadata(true, "Entity Filter", "Filter", "Filter to pass for a unit to add the stat")]
        public Reference<RequirementBase> EntityFilter
        {
            get; set;
        }

        [PropertyMetadata(true, "Tier Techs", "Filter", "Tier tech filter to pass for a unit to add the stat")]
        public Collection<Reference<TierTechAttributes>> TierTechAttrs { get; set; }

        public UnitUpgradeCountStatAttributes()
        {
            // Both settings start empty rather than null, so an unconfigured stat has an empty
            // filter reference and no tier techs.
            EntityFilter = Reference.GetEmptyReference<RequirementBase>();
            TierTechAttrs = new Collection<Reference<TierTechAttributes>>();
        }

        public sealed override StatUpdaterBase CreateStatUpdater()
        {
            // Each call returns a new updater built from this attributes object.
            return new UnitUpgradeCountStatUpdater(this);
        }

        #endregion
    }
}
