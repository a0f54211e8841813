/*
 * A progression item that also records the level at which it is granted; the ValueRange metadata
 * declares 1 as the lowest allowed level.
 */
using Carbon.Attributes;
using Carbon.Core;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class ProgressionOneTimeItem : ProgressionItem
    {
        private int _applyAtLevel;

        [PropertyMetadata(required: true,
            displayName: "Apply At Level",
            category: "Progression",
            description: "The level at which the progression item is granted.")]
        [ValueRange(MinValue = 1)]
        public int ApplyAtLevel
        {
            get => _applyAtLevel;
            set => _applyAtLevel = value;
        }
    }
}
