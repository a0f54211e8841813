/*
 * Requires a sight element's ranges to decrease strictly from one entry to the next.
 */
using System;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Attributes;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class SightAttributesValidator : AttributeValidatorBase<SightAttributes>
    {
        private const string kStealthDetectionAndSightRanges = "Stealth detection range {0} must be equal or less than sigth range {1}";

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ValidationResult Validate(IAttributeDatabase attributeDb, SightAttributes obj)
        {
            int[] ranges = new int[obj.Ranges.Count];
            for (int i = 0; i < obj.Ranges.Count; ++i)
            {
                ranges[i] = obj.Ranges[i].Range;

                if (i > 0)
                {
                    // Each range must be below the one before it. The sequence 10, 8, 5 passes,
                    // while 10, 10 fails because equal is not smaller, and the message shows both
                    // values. Zero or one range passes.
                    if (ranges[i - 1] > ranges[i])
                    {
                        continue;
                    }
                    else
                    {
                        return new ValidationResult(obj, ValidationResult.ResultValues.Failed, this.GetType().Name + " : \n" + String.Format(kStealthDetectionAndSightRanges, ranges[i - 1], ranges[i]));
                    }
                }
            }

            return ValidationResult.Passed;
        }
   }
}
