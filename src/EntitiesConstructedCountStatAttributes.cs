using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Evaluation;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pipeline;
using Carbon.Core.Storage;
using Carbon.Core.Types.Units;
using Carbon.Attributes;
using Carbon.Simulation.Systems.Player;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// Statistical attributes for a stat which monitors the amount of entities constructed
    /// converging on the entity blueprint type sepcified.
    /// </summary>
    [AttributeType]
    public sealed class EntitiesConstructedCountStatAttributes : PerPlayerStatAttributesBase
    {
        private Reference<RequirementBase> entityFilter;

        /// <summary>
        ///   Filter to determining whether entity counts towards stat.
        /// </summary>
        [PropertyMetadata(
            isUserVisible: true,
            displayName: "Entity Filter",
            group: "Filter",
            description: "Filter to pass for a constructed entity to count towards the stat")]
        public Reference<RequirementBase> EntityFilter
        {
            get { return entityFilter; }
            // Only constructed entities that pass this filter add to the count.
            set { Modify(ref entityFilter, value); }
        }

        /// <inheritdoc />
        public sealed override StatUpdaterBase CreateStatUpdater()
        {
            // Each call returns a new updater over these attributes.
            return new EntitiesConstructedCountStatUpdater(this);
        }
    }
}
