/*
 * Provides a validator for EntitiesWithinProximityRequirement whose Validate reads no field of its
 * input. It returns ValidationResult.Passed for every instance, so no requirement of this type can
 * fail validation here.
 */
using System.Runtime.CompilerServices;

using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Attributes;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    //------------------------------------------------------------------------
    // Validates EntitiesWithinProximityRequirement
    public sealed class EntitiesWithinProximityRequirementValidator : AttributeValidatorBase<EntitiesWithinProximityRequirement>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ValidationResult Validate(IAttributeDatabase attributeDb, EntitiesWithinProximityRequirement obj)
        {
            return ValidationResult.Passed;
        }
    }
}
