/*
 * Links an entity blueprint element to a progression tree and flattens that tree's buffs into
 * ProgressionBuffs when the attribute database loads it. The flattening walks ProgressionList
 * items recursively and appends each ProgressionItem's Buffs in order, so ProgressionBuffs mirrors
 * the tree as it was at load time.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Simulation.Progression;
using LitJson;

namespace Carbon.Simulation.Data
{
    /// <summary>
    /// Attribute describing the leveling logic.
    /// </summary>
    [AttributeType]
    public sealed class ProgressionAttributes : EntityBlueprintElement, IPostProcessed
    {
        private Reference<ProgressionList> _progression;
        private LevelingBasedOn _basedOn;
        private Collection<BuffAttributes> _progressionBuffs;

        public ProgressionAttributes()
        {
            // Starts empty so OnLoad can append into it; the list is marked JsonIgnore both ways,
            // so it is filled only by aggregation, never from serialized data.
            _progressionBuffs = new Collection<BuffAttributes>();
        }

        [PropertyMetadata(required: true,
            displayName: "Progression",
            category: "Progression",
            description: "The progression to apply to this entity as it levels up.")]
        [RequiredReference]
        public Reference<ProgressionList> Progression
        {
            get => _progression;
            set => _progression = value;
        }

        [PropertyMetadata(required: true,
            displayName: "Leveling Based On",
            category: "Progression",
            description: "Determines where the progression level is extracted from.")]
        public LevelingBasedOn BasedOn
        {
            get => _basedOn;
            set => _basedOn = value;
        }

        [PropertyMetadata()]
        [JsonIgnore(JsonIgnore.BothWays)]
        public Collection<BuffAttributes> ProgressionBuffs
        {
            get => _progressionBuffs;
            set => _progressionBuffs = value;
        }

        void IPostProcessed.OnLoad(IAttributeDatabase attributeDB)
        {
            // With no progression set, ProgressionBuffs stays as it was, normally empty.
            if (_progression.IsNull)
                return;

            // Collect all the progression buffs.
            _progression.Value.AggregateBuffs(ProgressionBuffs);
        }
    }
}
