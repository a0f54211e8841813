namespace Carbon.Simulation.Data
{
    using Carbon.Attributes;
    using Carbon.Core;
    using System;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Editable settings for the strategy that finds a random enemy; AI groups rank their abilities by
    /// the kind of finder (see AIGroupAbilityActivationMap.CompareTo).
    /// </summary>
    [AttributeType]
    public sealed class RandomEnemyTargetFinderAttributes : TargetFinderAttributesBase
    {
        /// <summary>
        /// No strategy class of its own is in the tree; like LineTargetFinderAttributes, the finder
        /// is identified by its attributes type.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Type GetTargetFinderType()
        {
            return ReflectionTypeHelpers.GetType<RandomEnemyTargetFinderAttributes>.kType;
        }
    }
}
