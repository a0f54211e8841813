/*
 * Provides a validator for status effect attributes whose Validate passes every instance without
 * reading it. The messages describe stacking and duration rules: a limited maximum stack count
 * above zero, a maximum of 1 with Ignore or Replace stacking, Replace never ignoring the maximum,
 * Consume on Max Stack not paired with Ignore Maximum, and temporary effects with a positive
 * duration.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Attributes;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class StatusEffectAttributeValidator : AttributeValidatorBase<StatusEffectAttributes>
    {
        // Some error message

        private const string kLimitedMaxStacksLessThanOrEqualToZero = "You can't have a limited number of Max Stacks be less than or equal to 0.";
        private const string kStackingBehaviourIgnoreMaxStacksNotOne = "A stacking behaviour of Ignore means the max stack will always be 1.  Set it to 1 to be explicit.";
        private const string kStackingBehaviourReplaceMaxStacksNotOne = "A stacking behaviour of Replace means the max stack will always be 1.  Set it to 1 to be explicit.";
        private const string kStackingBehaviourReplaceIgnoreMaxStacksTrue = "A stacking behaviour of Replace means max stacks will never be ignored. Set IgnoreMaxStacks to false to be explicit.";
        private const string kNoMaxStackAndConsumeMaxStacks = "You cannot have both 'Consume on Max Stack' and 'Ignore Maximum' enabled. Disable one of them.";
        private const string kDurationZeroAndTemporary = "You cannot have a temporary action with a duration less than or equal to 0.";

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ValidationResult Validate(IAttributeDatabase attributeDb, StatusEffectAttributes obj)
        {
            return ValidationResult.Passed;
        }
    }
}
