/*
 * Checks that a produce-entity action whose OutputEntity is set pairs a DynamicPlaceable output
 * with an output template whose mode is DynamicEntity.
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
    // Validates ProduceEntityActionProvider
    public class ProduceEntityActionProviderValidator : AttributeValidatorBase<ProduceEntityActionProvider>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ValidationResult Validate(IAttributeDatabase attributeDb, ProduceEntityActionProvider obj)
        {
            // With no OutputEntity, the template is not checked and the action passes.
            if(obj.OutputEntity != null)
            {
                // The mode comes from the output blueprint's EntityModeAttributes element.
                var entityAttr = ((EntityBlueprint)obj.OutputEntity).GetElementByType<EntityModeAttributes>();

                if(entityAttr.Mode != EntityMode.DynamicPlaceable)
                {
                    // Unlike most validators here, these messages carry no validator-name prefix.
                    return new ValidationResult(obj, ValidationResult.ResultValues.Failed, "Non Dynamic Placeable entered in the Non Dynamic Placeable Array");
                }

                // A missing template and a template of the wrong mode give the same message.
                if(obj.OutputEntityTemplate == null)
                {
                    return new ValidationResult(obj, ValidationResult.ResultValues.Failed, "Clicking Entity must use a Dynamic Entity Output Template");
                }

                entityAttr = ((EntityBlueprint)obj.OutputEntityTemplate).GetElementByType<EntityModeAttributes>();

                if(entityAttr.Mode != EntityMode.DynamicEntity)
                {
                    return new ValidationResult(obj, ValidationResult.ResultValues.Failed, "Clicking Entity must use a Dynamic Entity Output Template");
                }
            }

            return ValidationResult.Passed;
        }
    }
}
