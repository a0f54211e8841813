/*
 * Provides a validator for ConstructActionProvider whose Validate inspects nothing. Every
 * instance, with any field values, gets ValidationResult.Passed, so no asset of this type can fail
 * here.
 */
using System.Runtime.CompilerServices;

using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Attributes;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    //------------------------------------------------------------------------
    // Validates ConstructActionProvider
    public class ConstructActionProviderValidator : AttributeValidatorBase<ConstructActionProvider>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ValidationResult Validate(IAttributeDatabase attributeDb, ConstructActionProvider obj)
        {
            return ValidationResult.Passed;
        }
    }
}
