/*
 * Checks a weapon array's bindings. There must be at least one binding, each must be a blueprint
 * with WeaponAttributes, the first must lack TargetingAttributes, and no blueprint may appear
 * twice. Bindings are checked in order and the first problem ends the check.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Attributes;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    //------------------------------------------------------------------------
    // Validates WeaponEntityArrayAttributes
    // General: Multiple weapons requires the use of WeaponEntityArrayAttributes
    public class WeaponEntityArrayAttributesValidator : AttributeValidatorBase<WeaponEntityArrayAttributes>
    {
        // Some error messages
        private const string kMissingWeaponAttributes = "You cannot have an EntityBlueprint with no WeaponAttributes in WeaponEntityArrayAttributes.";
        private const string kPrimaryWeaponHasTargetingAttributes = "The primary weapon EntityBlueprint in WeaponEntityArrayAttributes should not have TargetingAttributes.";
        private const string kDuplicateWeaponBlueprints = "Duplicate weapon EntityBlueprints are not allowed in WeaponEntityArrayAttributes.";
        private const string kNoWeapons = "At least one weapon EntityBlueprint should be specified in WeaponEntityArrayAttributes.";
        /// <summary>
        /// Static, so it is shared by every instance. It is cleared at the start and end of each
        /// call, so entries left by an early return are removed on the next call.
        /// </summary>
        private static readonly SELRENEXHashSet<EntityBlueprint> sUniqueWeaponBlueprintsScratchpad = new SELRENEXHashSet<EntityBlueprint>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ValidationResult Validate(IAttributeDatabase attributeDb, WeaponEntityArrayAttributes obj)
        {
            var weaponArray = obj.AssetMap;
            sUniqueWeaponBlueprintsScratchpad.Clear();

            if (weaponArray.Bindings.Count == 0)
            {
                return new ValidationResult(obj, ValidationResult.ResultValues.Failed, this.GetType().Name + " : \n" + kNoWeapons);
            }

            for (int i = 0; i < weaponArray.Bindings.Count; ++i)
            {
                var binding = weaponArray.Bindings[i];
                // The binding is converted to an EntityBlueprint for the uniqueness set.
                EntityBlueprint blueprint = binding;

                if (binding.ContainsType<WeaponAttributes>() == false)
                {
                    return new ValidationResult(obj, ValidationResult.ResultValues.Failed, this.GetType().Name + " : \n" + kMissingWeaponAttributes);
                }

                // Only the binding at index 0 is treated as primary; later bindings may carry
                // TargetingAttributes.
                if (i == 0)
                {
                    // First (or primary) weapon should not have targeting attributes
                    if (binding.ContainsType<TargetingAttributes>() == true)
                    {
                        return new ValidationResult(obj, ValidationResult.ResultValues.Failed, this.GetType().Name + " : \n" + kPrimaryWeaponHasTargetingAttributes);
                    }
                }

                // TryAdd returns false for a blueprint already added. With bindings A, B, A the
                // third fails, after its weapon check has passed.
                if (!sUniqueWeaponBlueprintsScratchpad.TryAdd(blueprint))
                {
                    return new ValidationResult(obj, ValidationResult.ResultValues.Failed, this.GetType().Name + " : \n" + kDuplicateWeaponBlueprints);
                }
            }

            sUniqueWeaponBlueprintsScratchpad.Clear();

            return ValidationResult.Passed;
        }
    }
}
