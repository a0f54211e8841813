using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;

namespace Carbon.Simulation.Data
{
    /// <summary>
    /// Leaf of a progression tree; holds buffs directly and contributes them when the tree is
    /// aggregated.
    /// </summary>
    public abstract class ProgressionItem : ProgressionBase, IPostProcessed
    {
        private BuffAttributes[] _buffs;

        [PropertyMetadata(required: true,
            displayName: "Buff",
            category: "Progression",
            description: "The buff to apply for this progression item.")]
        [RequiredReference]
        public BuffAttributes[] Buffs
        {
            get => _buffs;
            set => _buffs = value;
        }

        public override void AggregateBuffs(Collection<BuffAttributes> aggregator)
        {
            // Assumes _buffs is non-null; an empty array adds nothing.
            if (_buffs.Length == 0)
                return;

            // Adds the whole array in one call, null entries included.
            aggregator.AddRange(_buffs);
        }

        void IPostProcessed.OnLoad(IAttributeDatabase attributeDB)
        {
            // The buffs' tactical icons were resolved here; this version's buffs carry no icon,
            // so nothing is left to resolve on load.
        }
    }
}
