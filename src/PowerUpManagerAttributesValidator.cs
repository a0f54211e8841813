/*
 * Requires the power-up manager's Times and Weights lists each to be non-decreasing.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Attributes;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class PowerUpManagerAttributesValidator : AttributeValidatorBase<PowerUpManagerAttributes>
    {
        private const string kChronologicalOrderMismatchMessage = "The Time/Weight pairs must all be in chronological order.";

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ValidationResult Validate(IAttributeDatabase attributeDb, PowerUpManagerAttributes obj)
        {
            // Starting at 0 also makes a negative first value fail. Times 0, 2, 2, 5 pass, while
            // 3, 1 fails at index 1.
            float prev = 0f;
            for (int i = 0; i < obj.Times.Count; i++)
            {
                if (obj.Times[i] >= prev)
                {
                    prev = obj.Times[i];
                    continue;
                }

                return new ValidationResult(obj, ValidationResult.ResultValues.Failed, this.GetType().Name + " : \n" + kChronologicalOrderMismatchMessage);
            }

            // Reset so that Weights is checked on its own, with the same rule and the same
            // message. Empty lists pass.
            prev = 0f;
            for (int i = 0; i < obj.Weights.Count; i++)
            {
                if (obj.Weights[i] >= prev)
                {
                    prev = obj.Weights[i];
                    continue;
                }

                return new ValidationResult(obj, ValidationResult.ResultValues.Failed, this.GetType().Name + " : \n" + kChronologicalOrderMismatchMessage);
            }

            return ValidationResult.Passed;
        }
   }
}
