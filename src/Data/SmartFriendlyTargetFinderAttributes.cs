namespace Carbon.Simulation.Data
{
    using Carbon.Attributes;
    using Carbon.Core;
    using System;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Editable settings for the strategy that finds the friendly entity the finder rates best; AI
    /// groups rank their abilities by the kind of finder (see AIGroupAbilityActivationMap.CompareTo).
    /// </summary>
    [AttributeType]
    public sealed class SmartFriendlyTargetFinderAttributes : TargetFinderAttributesBase
    {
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
