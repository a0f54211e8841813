/*
 * Rejects an entity-mode element whose Mode was already seen by this validator, so each mode is
 * allowed only once.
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
    // Validates an instance of EntityModeAttributes
    public class EntityModeAttributesValidator : AttributeValidatorBase<EntityModeAttributes>
    {
        private const string kEntityModeAlreadyAdded = "This entity has multiple attributes of the same mode: {0}";
        /// <summary>
        /// Static and never cleared in this class, so it keeps every mode added across all calls
        /// and all instances. The first element with a given mode passes and any later one with
        /// that mode fails.
        /// </summary>
        private static readonly SELRENEXHashSet<EntityMode> sValidationScratchpad = new SELRENEXHashSet<EntityMode>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ValidationResult Validate(IAttributeDatabase attributeDb, EntityModeAttributes obj)
        {

            // A linear scan of the set for an equal mode. A mode is added only after it passes, so
            // the set holds no repeats.
            foreach (EntityMode mode in sValidationScratchpad)
            {
                if (mode == obj.Mode)
                {
                    return new ValidationResult(obj, ValidationResult.ResultValues.Failed, this.GetType().Name + " : \n" + String.Format(kEntityModeAlreadyAdded, obj.Mode));
                }
            }

            sValidationScratchpad.Add(obj.Mode);
            return ValidationResult.Passed;
        }
    }
}
