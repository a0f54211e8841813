using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Evaluation;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Storage;
using Carbon.Core.Types.Units;
using Carbon.Attributes;
using Carbon.Simulation.Systems.Player;
using Carbon.Simulation.Data;
using Carbon.Core;
using Carbon.Core.Events;
using Carbon.Core.Pipeline;

namespace Carbon.Simulation
{
    /// <summary>
    /// Statistical attributes for a stat which monitors the amount of entities killed
    /// by the player while utilizing a state entry to determine the value it uses
    /// per unit (entity).
    /// </summary>
    [AttributeType]
    public sealed class EntitiesKilledScoreStatAttributes : PerPlayerStatAttributesBase
    {
        private Reference<RequirementBase> entityFilter;
        private WeightedEntityBlueprintMap weightMap;

        /// <summary>
        ///   Filter to determining whether entity counts towards stat.
        /// </summary>
        [PropertyMetadata(
            isUserVisible: true,
            displayName: "Entity Filter",
            group: "Filter",
            description: "Filter to pass for a killed entity to count towards the stat")]
        public Reference<RequirementBase> EntityFilter
        {
            get { return entityFilter; }
            // The filter decides whether a killed entity counts toward the stat at all, before any
            // weight applies.
            set { Modify(ref entityFilter, value); }
        }

        /// <summary>
        /// Map of blueprint to weight used to handle certain entities counting towards the score more-so
        /// than others based off their blueprint.
        /// </summary>
        [PropertyMetadata(
            isUserVisible: true,
            displayName: "Weight Map",
            group: "Weights",
            description: "Map of EntityBlueprint to weight; allows for different entity types to contribute different weighted values towards the stat")]
        public WeightedEntityBlueprintMap WeightMap
        {
            get { return weightMap; }
            // The weight map sets how much each killed entity adds, by blueprint, so kills of
            // different types can score differently.
            set { Modify(ref weightMap, value); }
        }

        /// <inheritdoc />
        public sealed override StatUpdaterBase CreateStatUpdater()
        {
            // Each call returns a new updater over these attributes.
            return new EntitiesKilledScoreStatUpdater(this);
        }
    }
}
