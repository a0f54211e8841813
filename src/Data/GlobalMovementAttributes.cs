/*
 * Holds global movement tuning settings that are shared across units: group clump distance,
 * focus-click shrink, height-tier bias and avoidance awareness radius. Three of the values use
 * Real from the Q64 numerics namespace rather than float. The ValueRange attributes describe the
 * allowed bounds as metadata only. None of the setters clamp or validate, so out-of-range values
 * are stored unchanged.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data.Journal;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class GlobalMovementAttributes : ObjectBase
    {
        private Real _groupClumpDistance;
        private Real _focusClickShrinkAmount;
        private bool _biasGroupMovementToSameHeightTier;
        private Real _avoidanceAwarenessRadius;

        /// <summary>
        /// Beyond this distance from the group, a unit stops keeping its offset within the group
        /// and paths straight to the destination.
        /// </summary>
        [PropertyMetadata(true, "Group Clump Distance", "Movement Settings", "How far appart a unit has to be to stop using relative to group movement (tray movement) and just walk directly to destination.")]
        [ValueRange(MinValue = 0)]
        public Real GroupClumpDistance
        {
            get => _groupClumpDistance;
            set => _groupClumpDistance = value;
        }

        /// <summary>
        /// A shrink value of 0.5 would leave the clicked formation at half of its unshrunk effect,
        /// midway between a full shrink and no change.
        /// </summary>
        [PropertyMetadata(true, "Focus Click Shrink Amount", "Movement Settings", "When a focus click is performed, how much should it shrink? (0 = full shrink, 1 = no effect)")]
        [ValueRange(MinValue = 0, MaxValue = 1)]
        public Real FocusClickShrinkAmount
        {
            get => _focusClickShrinkAmount;
            set => _focusClickShrinkAmount = value;
        }

        [PropertyMetadata(true, "Bias Group Movement To Same Height Tier", "Movement Settings", "Should units moved as a group attempt to stay on the same height tier as the height tier of the original click?")]
        public bool BiasGroupMovementToSameHeightTier
        {
            get => _biasGroupMovementToSameHeightTier;
            set => _biasGroupMovementToSameHeightTier = value;
        }

        /// <summary>
        /// A larger radius widens the area each unit checks for others to avoid, which drives up
        /// the cost.
        /// </summary>
        [PropertyMetadata(true, "Awareness Radius", "Movement Settings", "How far away a unit can see and start avoiding another unit. WARNING : Performance sensitive")]
        [ValueRange(MinValue = 0)]
        public Real AvoidanceAwarenessRadius
        {
            get => _avoidanceAwarenessRadius;
            set => _avoidanceAwarenessRadius = value;
        }
    }
}
