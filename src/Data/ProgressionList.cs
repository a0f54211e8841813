/*
 * Groups progression entries, which may be items or further lists, and gathers their buffs
 * depth-first into one shared collection.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Simulation.Progression;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class ProgressionList : ProgressionBase
    {
        private Reference<ProgressionBase>[] _progressionItems;

        /// <summary>
        /// The list of progression items.
        /// </summary>
        [PropertyMetadata(required: true,
            displayName: "Items",
            category: "Progression",
            description: "The items contained in this progression list. Note that lists can be nested")]
        [RequiredReference]
        public Reference<ProgressionBase>[] Items
        {
            get => _progressionItems;
            set => _progressionItems = value;
        }

        public override void AggregateBuffs(Collection<BuffAttributes> aggregator)
        {
            // Recurses through nested lists in array order, skipping null references; for example
            // items [A, null, B], where A is a list holding an item with buffs b1, b2 and B is an
            // item with b3, append b1, b2, b3.
            foreach (Reference<ProgressionBase> progressionItem in _progressionItems)
            {
                if (progressionItem.IsNull)
                    continue;

                progressionItem.Value.AggregateBuffs(aggregator);
            }
        }
    }
}
