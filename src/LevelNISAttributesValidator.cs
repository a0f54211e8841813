/*
 * Requires idle, intro and outro NIS references on a level, unless its validation mode opts out.
 */
using System.Runtime.CompilerServices;

using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Attributes;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class LevelNISAttributesValidator : AttributeValidatorBase<LevelNISAttributes>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ValidationResult Validate(IAttributeDatabase attributeDb, LevelNISAttributes obj)
        {
            // NoValidate skips every check, so all three references may be null.
            if (obj.ValidationMode == LevelNISValidationMode.NoValidate)
            {
                return ValidationResult.Passed;
            }

            // The references are checked in idle, intro, outro order, and only the first missing
            // one is reported.
            if (obj.LevelNISIdle == null)
            {
                return new ValidationResult(obj, ValidationResult.ResultValues.Failed, this.GetType().Name + " : \n" + $"No Idle Level NIS");
            }
            if (obj.LevelNISIntro == null)
            {
                return new ValidationResult(obj, ValidationResult.ResultValues.Failed, this.GetType().Name + " : \n" + $"No Intro Level NIS");
            }
            if (obj.LevelNISOutro == null)
            {
                return new ValidationResult(obj, ValidationResult.ResultValues.Failed, this.GetType().Name + " : \n" + $"No Outro Level NIS");
            }

            return ValidationResult.Passed;
        }
   }
}
