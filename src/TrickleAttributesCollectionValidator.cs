/*
 * Requires every trickle entry's interval length to exceed a small epsilon.
 */
using System.Runtime.CompilerServices;

using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Attributes;
using Carbon.Simulation.Data;
using Symphony3D;

namespace Carbon.Simulation
{
    public class TrickleAttributesCollectionValidator : AttributeValidatorBase<TrickleAttributesCollection>
    {
        private const string kNonPositiveIntervalLength = "IntervalLength must be positive and not too close to zero.";

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ValidationResult Validate(IAttributeDatabase attributeDb, TrickleAttributesCollection obj)
        {
            // A null entry list has nothing to check and passes.
            if (obj.TrickleEntries == null)
                return ValidationResult.Passed;

            foreach (var t in obj.TrickleEntries)
            {
                // An interval at or below Static.EpsilonDelta, including zero or a negative value,
                // fails. The result is attached to that entry rather than to the collection.
                if (t.IntervalLength <= Static.EpsilonDelta)
                {
                    return new ValidationResult(t, ValidationResult.ResultValues.Failed, this.GetType().Name + " : \n" + kNonPositiveIntervalLength);
                }
            }

            return ValidationResult.Passed;
        }
    }
}
