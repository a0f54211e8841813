/*
 * Rejects a blueprint element whose ActivationStage is outside a fixed set of four stages.
 */
using System;
using System.Runtime.CompilerServices;

using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Attributes;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    //------------------------------------------------------------------------
    // Validates EntityBlueprintElement
    public class EntityBlueprintElementValidator : AttributeValidatorBase<EntityBlueprintElement>
    {
        private const string kUnhandledInvalidActivationStageFormat = "Invalid ActivationStage: '{0}'";

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ValidationResult Validate(IAttributeDatabase attributeDb, EntityBlueprintElement obj)
        {
            // PreEntityCreation, PostAbilityRegistration, PostAllRegistration and
            // PostEntityCreation are accepted. Any other value, including a number cast to the
            // enum that names no member, reaches the default branch and fails with that value in
            // the message.
            switch (obj.ActivationStage)
            {
                case ActivationStage.PreEntityCreation:
                case ActivationStage.PostAbilityRegistration:
                case ActivationStage.PostAllRegistration:
                case ActivationStage.PostEntityCreation:
                    break;

                default:
                    return new ValidationResult(obj, ValidationResult.ResultValues.Failed, this.GetType().Name + " : \n" + String.Format(kUnhandledInvalidActivationStageFormat, obj.ActivationStage)); 
            }

            return ValidationResult.Passed;
        }
    }
}
