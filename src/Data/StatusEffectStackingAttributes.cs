/*
 * Holds the settings that decide how repeated applications of one status effect combine. These are
 * a stack limit, whether that limit is ignored or ends the effect when reached, and the enums
 * chosen for stacking, destacking, duration and duration refresh. All members are plain stored
 * values with no checks between them.
 */
namespace Carbon.Simulation.Data
{
    using Carbon.Attributes;
    using Carbon.Core;
    using System.Runtime.CompilerServices;

    [AttributeType]
    public sealed class StatusEffectStackingAttributes : ObjectBase
    {
        /// <summary>
        /// Every field starts at its default: 0 stacks, both flags false, and each enum at its
        /// member with value 0.
        /// </summary>
        private int maxStacks;
        private bool ignoreMaxStacks;
        private bool consumeOnMaxStack;
        private StatusEffectStackingBehaviour stackingBehaviour;
        private StatusEffectDestackingBehaviour destackingBehaviour;
        private StatusEffectDurationType durationType;
        private StatusEffectRefreshBehaviour refreshBehaviour;

        /// <summary>
        /// ValueRange sets a floor of 0 and no ceiling, so 0 is a permitted maximum; the setter
        /// itself checks nothing and stores any int.
        /// </summary>
        [PropertyMetadata(true, "Stacking - Maximum", "Stacking", "The maximum number of times a status effect can be stacked.")]
        [ValueRange(MinValue = 0)]
        public int MaxStacks
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => maxStacks;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set => maxStacks = value;
        }

        /// <summary>
        /// Nothing here stops both this flag and ConsumeOnMaxStack from being set at once; the two
        /// are stored independently.
        /// </summary>
        [PropertyMetadata(true, "Stacking - Ignore Maximum", "Stacking", "When clicked the maximum number of stacks is ignored.")]
        public bool IgnoreMaxStacks
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => ignoreMaxStacks;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set => ignoreMaxStacks = value;
        }

        [PropertyMetadata(true, "Stacking - Consume on Max Stack", "Stacking", "If enabled, status effect will end if the maximum number of stacks is reached.")]
        public bool ConsumeOnMaxStack
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => consumeOnMaxStack;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set => consumeOnMaxStack = value;
        }

        /// <summary>
        /// The stacking and destacking enums are separate fields, so how stacks are added and how
        /// they are removed are chosen apart.
        /// </summary>
        [PropertyMetadata(true, "Stacking - Stacking Behaviour", "Stacking", "Determines how the Status Effect actions should stack when an additional status effect of the same type is instigated.")]
        public StatusEffectStackingBehaviour StackingBehaviour
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => stackingBehaviour;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set => stackingBehaviour = value;
        }

        [PropertyMetadata(true, "Stacking - Destacking Behaviour", "Stacking", "Determines how the Status Effect actions should destack when a stack duration ends.")]
        public StatusEffectDestackingBehaviour DestackingBehaviour
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => destackingBehaviour;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set => destackingBehaviour = value;
        }

        /// <summary>
        /// Duration type and refresh behaviour are likewise independent fields; setting one does
        /// not change the other.
        /// </summary>
        [PropertyMetadata(true, "Stacking - Duration", "Stacking", "Determines whether the status effect is temporary, or indefinite (i.e. permanent until some other action disables it.")]
        public StatusEffectDurationType DurationType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => durationType;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set => durationType = value;
        }

        [PropertyMetadata(true, "Stacking - Refresh Duration", "Stacking", "Determines whether or not stack duration is refreshed when an additional status effect of the same type is instigated.")]
        public StatusEffectRefreshBehaviour RefreshBehaviour
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => refreshBehaviour;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set => refreshBehaviour = value;
        }
    }
}
