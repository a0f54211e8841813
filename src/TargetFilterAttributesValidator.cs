/*
 * Limits the requirements a position-only target filter may carry. Filters with other alliance
 * flags pass unchecked.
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
    // Validates TargetFilterAttributes
    public sealed class TargetFilterAttributesValidator : AttributeValidatorBase<TargetFilterAttributes>
    {
        private const string kUnnecessaryRequirements = "Target requirements only affect entities";
        private const string kUseAllianceTargetingFlags = "Use Alliance Targeting Flags instead of requirements for diplomacy.";

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ValidationResult Validate(IAttributeDatabase attributeDb, TargetFilterAttributes obj)
        {
            // Only a filter whose compiled flags equal PositionTargetFlags has its requirements
            // inspected.
            if (obj.CompiledTargetableEntityAllianceFlags == AllianceFlags.PositionTargetFlags)
            {
                // The first offending requirement stops the scan.
                foreach (var target in obj.TargetRequirements.TargetProperties.Requirements)
                {
                    TargetRequirementBase requirement = target.RefParse<TargetRequirementBase>();

                    // The runtime type must equal DiplomaticRelationRequirement exactly. Any other
                    // requirement type, including a subclass, fails because requirements only act
                    // on entities.
                    Type type = requirement.GetType();

                    if (type == typeof(DiplomaticRelationRequirement))
                    {
                        DiplomaticRelationRequirement diplomaticRelationRequirement = requirement as DiplomaticRelationRequirement;

                        // Enemy and Friendly relations fail because alliance flags express them.
                        // Any other relation passes and the scan continues.
                        if (diplomaticRelationRequirement.DiplomaticRelation == DiplomaticRelation.Enemy ||
                            diplomaticRelationRequirement.DiplomaticRelation == DiplomaticRelation.Friendly)
                        {
                            return new ValidationResult(obj, ValidationResult.ResultValues.Failed, this.GetType().Name + " : \n" + kUseAllianceTargetingFlags);
                        }
                    }
                    else
                    {
                        return new ValidationResult(obj, ValidationResult.ResultValues.Failed, this.GetType().Name + " : \n" + kUnnecessaryRequirements);
                    }
                }
            }

            return ValidationResult.Passed;
        }
    }
}
