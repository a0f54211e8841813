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
        /// No strategy class of its own is in the tree; like LineTargetFinderAttributes, the finder
        /// is identified by its attributes type.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Type GetTargetFinderType()
        {
            return ReflectionTypeHelpers.GetType<SmartEnemyTargetFinderAttributes>.kType;
        }
    }
}
