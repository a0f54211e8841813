/*
 * Pairs one map slot's configurable attributes with a flag that exempts that slot's commander from
 * the game mode's win and loss rules.
 */
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;

namespace Carbon.Simulation.Data
{
    public class SlotAttributesEntry
    {
        [PropertyMetadata(true, "Elimination Independent", "Attributes", "Sets if the commander using this slot isn't bound by the game mode win/loss attributes.")]
        public bool EliminationIndependent { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// A reference to separately defined SlotAttributes data, not an inline copy of it.
        /// </summary>
        [PropertyMetadata(true, "Slot Attributes", "Attributes", "Details for configurable slots for this map.")]
        public Reference<SlotAttributes> SlotAttributes { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    }
}
