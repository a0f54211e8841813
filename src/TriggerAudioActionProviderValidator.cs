/*
 * Provides three validators for audio and bound-effect action providers that read nothing from
 * their input and pass every instance.
 */
using System.Runtime.CompilerServices;

using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Attributes;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    //------------------------------------------------------------------------
    // Validates TriggerAudioActionProvider
    public sealed class TriggerAudioActionProviderValidator : AttributeValidatorBase<TriggerAudioActionProvider>
    {
        /// <summary>
        /// Returns Passed for any TriggerAudioActionProvider, so no asset of this type fails
        /// validation.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ValidationResult Validate(IAttributeDatabase attributeDb, TriggerAudioActionProvider obj)
        {
            return ValidationResult.Passed;
        }
    }

    //------------------------------------------------------------------------
    // Validates StopBoundFXActionProvider
    public sealed class StopBoundFXActionProviderValidator : AttributeValidatorBase<StopBoundFXActionProvider>
    {
        /// <summary>
        /// Returns Passed for any StopBoundFXActionProvider, with no field read.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ValidationResult Validate(IAttributeDatabase attributeDb, StopBoundFXActionProvider obj)
        {
            return ValidationResult.Passed;
        }
    }

    //------------------------------------------------------------------------
    // Validates TriggerBoundFXActionProvider
    public sealed class TriggerBoundFXActionProviderValidator : AttributeValidatorBase<TriggerBoundFXActionProvider>
    {
        /// <summary>
        /// Returns Passed for any TriggerBoundFXActionProvider, with no field read.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ValidationResult Validate(IAttributeDatabase attributeDb, TriggerBoundFXActionProvider obj)
        {
            return ValidationResult.Passed;
        }
    }
}
