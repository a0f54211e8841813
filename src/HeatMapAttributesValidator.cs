/*
 * Requires a heat map's DecreaseHeatTime to be above zero.
 */
using System.Runtime.CompilerServices;

using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Attributes;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class HeatMapAttributesValidator : AttributeValidatorBase<HeatMapAttributesBase>
    {
        private const string kDecreaseHeatTimeEqualToZero = "You can't have the decrease heat time to be less than or equal to 0.";

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ValidationResult Validate(IAttributeDatabase attributeDb, HeatMapAttributesBase obj)
        {
            // Compared with Q64.Real.Zero, so a value of exactly zero fails as well as any
            // negative one. Every other field passes unchecked.
            if (obj.DecreaseHeatTime <= Carbon.Core.Numerics.Q64.Real.Zero)
            {
                return new ValidationResult(obj, ValidationResult.ResultValues.Failed, this.GetType().Name + " : \n" + kDecreaseHeatTimeEqualToZero);
            }

            return ValidationResult.Passed;
        }
   }
}
