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
    /// a player has constructed while utilizing a state entry to determine the weighted value it uses
    /// per unit (entity).
    /// </summary>
    [AttributeType]
    public sealed class EntitiesConstructedScoreStatAttributes : PerPlayerStatAttributesBase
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
            description: "Filter to pass for a constructed entity to count towards the stat")]
        public Reference<RequirementBase> EntityFilter
        {
            get { return entityFilter; }
            // The filter chooses which constructed entities count toward the score.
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
            // Each constructed entity that passes the filter adds its blueprint's weight from this
            // map to the score.
            set { Modify(ref weightMap, value); }
        }

        /// <inheritdoc />
        public sealed override StatUpdaterBase CreateStatUpdater()
        {
            // Each call returns a new updater over these attributes.
            return new EntitiesConstructedScoreStatUpdater(this);
        }
    }
}
