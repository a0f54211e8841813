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
            // General Module Attributes
            service.RegisterValidator(new EntityModeAttributesValidator());

            // Faction Attributes
            service.RegisterValidator(new FactionAttributesValidator());

            // Environment Attributes
            service.RegisterValidator(new ParabolicAttributesValidator());
            service.RegisterValidator(new ResourceNodeAttributesValidator());
            service.RegisterValidator(new HarvesterAttributesValidator());
            service.RegisterValidator(new SightAttributesValidator());
            service.RegisterValidator(new SkeletonAttributesValidator());
            service.RegisterValidator(new TrickleAttributesCollectionValidator());

            // Items Attributes
            service.RegisterValidator(new ProductionAttributesValidator());
            service.RegisterValidator(new ProduceEntityActionProviderValidator());
            service.RegisterValidator(new TriggerAudioActionProviderValidator());
            service.RegisterValidator(new StopBoundFXActionProviderValidator());
            service.RegisterValidator(new TriggerBoundFXActionProviderValidator());
            service.RegisterValidator(new HeatMapAttributesValidator());
            service.RegisterValidator(new PowerUpManagerAttributesValidator());
            service.RegisterValidator(new ConstructActionProviderValidator());

            // AI Ability Attributes
            service.RegisterValidator(new AbilityCollectionAttributesValidator());
            service.RegisterValidator(new AbilityAttributesValidator());

            // Targeting Attributes
            service.RegisterValidator(new EntitiesWithinProximityRequirementValidator());
            service.RegisterValidator(new TagRequirementValidator());
            service.RegisterValidator(new TargetFilterAttributesValidator());

            // Weapon Attributes
            service.RegisterValidator(new WeaponEntityArrayAttributesValidator());
            service.RegisterValidator(new WeaponAttributesValidator());

            // Generic Attributes
            service.RegisterValidator(new EntityBlueprintElementValidator());
            // The element and whole-blueprint validators are registered after the element-specific
            // ones.
            service.RegisterValidator(new EntityBlueprintValidator());

            // Cross Compiled Attributes
            service.RegisterValidator(new BuffAttributeValidator());
            service.RegisterValidator(new StatusEffectAttributeValidator());
        }
    }
}
