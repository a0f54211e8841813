/*
 * Checks that a parabolic projectile's material keeps OptimalHeight at or above MinimumHeight.
 */
using System.Runtime.CompilerServices;

using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Attributes;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public class ParabolicAttributesValidator : AttributeValidatorBase<ParabolicAttributes>
    {
        private const string kInvalidOptimalHeight = "OptimalHeight must be greater or equal to MinimumHeight";

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ValidationResult Validate(IAttributeDatabase attributeDb, ParabolicAttributes obj)
        {
            // The override is used when it is set and parses as the material properties type;
            // otherwise the first scenario material is checked.
            var material = obj.MaterialOverride?.RefParse<ParabolicProjectileMaterialProperties>();
            // Read before either branch, so ScenarioMaterials is expected to hold at least one
            // entry even when an override exists.
            var scenarioMaterial = obj.ScenarioMaterials.ScenarioMaterials[0];

            if (material != null)
            {
                // Equal heights pass; for example, a minimum of 5 with an optimal of 4 fails.
                if (material.OptimalHeight < material.MinimumHeight)
                {
                    return new ValidationResult(obj, ValidationResult.ResultValues.Failed,
                        this.GetType().Name + " : \n" + kInvalidOptimalHeight);
                }
            }
            else
            {
                if (scenarioMaterial.Material != null)
                {
                    var properties =
                        scenarioMaterial.Material.RefParse<ParabolicProjectileMaterialProperties>();

                    // A scenario material of another type is not checked and passes.
                    if (properties != null)
                    {
                        if (properties.OptimalHeight < properties.MinimumHeight)
                        {
                            return new ValidationResult(obj, ValidationResult.ResultValues.Failed,
                                this.GetType().Name + " : \n" + kInvalidOptimalHeight);
                        }
                    }
                }
            }

            return ValidationResult.Passed;
        }
    }
}
