namespace Carbon.Simulation.Data
{
    using Carbon.Attributes;
    using Carbon.Core;
    using System;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Editable settings for the strategy that finds the enemy the finder rates best; AI groups rank
    /// their abilities by the kind of finder (see AIGroupAbilityActivationMap.CompareTo).
    /// </summary>
    [AttributeType]
    public sealed class SmartEnemyTargetFinderAttributes : TargetFinderAttributesBase
    {
        private int ranking;

        /// <summary>
        /// Orders two smart enemy finders of one AI group; the lower ranking sorts first.
        /// </summary>
        [PropertyMetadata(true, "Ranking", "Targeting", "The order of this finder among the smart enemy finders of an AI group")]
        public int Ranking
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => ranking;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set => ranking = value;
        }

        /// <summary>
        /// The strategy class of this finder is not in the tree.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Type GetTargetFinderType()
        {
            throw null;
        }
    }
}
