using System;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public class SimulationValidation
    {
        /// <summary>
        /// Registers one instance of each validator. Instance-field scratchpads are therefore
        /// reused for every object that validator checks.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RegisterValidators(ValidationService service)
        {
            // The validators of entity modes, factions, parabolic, resource node, harvester, sight,
            // skeleton, production, produce-entity, power-up manager, ability collection, ability,
            // target filter, weapon array, weapon, blueprint element and buff attributes check
            // another version's data; they stay out of the build and are not registered.

            // Environment Attributes
            service.RegisterValidator(new TrickleAttributesCollectionValidator());
            service.RegisterValidator(new DefaultRosterAttributesValidator());
            service.RegisterValidator(new AIArmySpecificationAttributesValidator());

            // Items Attributes
            service.RegisterValidator(new TriggerAudioActionProviderValidator());
            service.RegisterValidator(new StopBoundFXActionProviderValidator());
            service.RegisterValidator(new TriggerBoundFXActionProviderValidator());
            service.RegisterValidator(new HeatMapAttributesValidator());
            service.RegisterValidator(new ConstructActionProviderValidator());
            service.RegisterValidator(new HealthOverTimeActionProviderValidator());
            service.RegisterValidator(new RemoveEntityActionProviderValidator());
            service.RegisterValidator(new SetModelMaterialByDiplomacyStateActionProviderValidator());
            service.RegisterValidator(new SetModelMaterialOverrideActionProviderValidator());
            service.RegisterValidator(new WeaponSwapActionProviderValidator());
            service.RegisterValidator(new EntityActivationAttributesValidator());

            // Targeting Attributes
            service.RegisterValidator(new EntitiesWithinProximityRequirementValidator());
            service.RegisterValidator(new TagRequirementValidator());
            service.RegisterValidator(new AbilityStateRequirementValidator());
            service.RegisterValidator(new AIGroupMemberSpreadRequirementValidator());
            service.RegisterValidator(new TagsAttributesValidator());
            service.RegisterValidator(new TagCollectionAttributesValidator());

            // Generic Attributes
            // The whole-blueprint validator is registered after the element-specific ones.
            service.RegisterValidator(new EntityBlueprintValidator());

            // Cross Compiled Attributes
            service.RegisterValidator(new StatusEffectAttributeValidator());
        }
    }
}
