/*
 * Checks a whole entity blueprint. It first scans the element array for null and repeated ID
 * entries, then runs a fixed sequence of per-aspect checks that share one message string by
 * reference. Each check returns false and appends text to the message on failure, and the first
 * false ends validation with that message. Only the projectile check has a condition; the rest
 * return true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Attributes;
using Carbon.Simulation.Data;
using Symphony3D;

namespace Carbon.Simulation
{
    public class EntityBlueprintValidator : AttributeValidatorBase<EntityBlueprint>
    {
        // Error messages
        const string kNullElementInArray = "You cannot have a null entry in an EntityBlueprint. ";
        /// <summary>
        /// The format slot takes the repeated element ID.
        /// </summary>
        const string kDuplicateSuidInArrayFormat = "You cannot have a the same Suid entry in an EntityBlueprint. Duplicate: '{0}' ";
        const string kDuplicateTypeInArrayFormat = "You cannot have a the same entry Type in an EntityBlueprint. Duplicate: '{0}' ";

        // Other constants
        const string kValidatorSource = "{0} : \n";
        const string kUnkownSource = "Unnamed Validator : \n";

        // Validation state
        private HashSet<Suid> mSuidHashset = new HashSet<Suid>();
        private HashSet<Type> mTypeHashset = new HashSet<Type>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ValidationResult Validate(IAttributeDatabase attributeDb, EntityBlueprint obj)
        {
            // Starts empty and is passed by reference to each check below, which appends its own
            // text on failure.
            string message = "";

            // Make sure the EntityBlueprint isn't full of null and duplicate entries
            mSuidHashset.Clear();

            // Scans the elements in order. With IDs A, B, A the third element fails and names A,
            // and a null element placed before it would fail first.
            foreach (EntityBlueprintElement element in obj.ElementsArray)
            {
                // An element that does not parse as an EntityBlueprintElement counts as a null
                // entry.
                if (element.RefParse<EntityBlueprintElement>() == null)
                {

                    return new ValidationResult(obj, ValidationResult.ResultValues.Failed,
                        this.GetType().Name + " : \n" + kNullElementInArray);
                }
                else if(mSuidHashset.Contains(element.ID))
                {
                    return new ValidationResult(obj, ValidationResult.ResultValues.Failed, this.GetType().Name + " : \n" + String.Format(kDuplicateSuidInArrayFormat, element.ID.ToString()));
                }
                else
                {
                    // Only IDs of elements that passed are recorded. The set belongs to the
                    // validator instance and is cleared at the start of each call, so leftovers
                    // from an early return do not affect the next blueprint.
                    mSuidHashset.Add(element.ID);
                }
            }

            // The checks run in this fixed order and stop at the first one that returns false, so
            // at most one check's text ends up in the result.
            if (!ValidateGarrison(obj, ref message))
            {
                return new ValidationResult(obj, ValidationResult.ResultValues.Failed, this.GetType().Name + " : \n" + message);
            }

            if (!ValidateProjectileBlueprint(obj, ref message))
            {
                return new ValidationResult(obj, ValidationResult.ResultValues.Failed, this.GetType().Name + " : \n" + message);
            }

            if (!ValidateTargetingOrWeaponArrayBlueprint(obj, ref message))
            {
                return new ValidationResult(obj, ValidationResult.ResultValues.Failed, this.GetType().Name + " : \n" + message);
            }

            if (!ValidateRTSCollisionBlueprint(obj, ref message))
            {
                return new ValidationResult(obj, ValidationResult.ResultValues.Failed, this.GetType().Name + " : \n" + message);
            }

            if (!ValidateMoverAttributesBlueprint(obj, ref message))
            {
                return new ValidationResult(obj, ValidationResult.ResultValues.Failed, this.GetType().Name + " : \n" + message);
            }

            if (!ValidateProductionLoadoutAttributes(obj, ref message))
            {
                return new ValidationResult(obj, ValidationResult.ResultValues.Failed, this.GetType().Name + " : \n" + message);
            }

            if (!ValidateProduceTechAttributes(obj, ref message))
            {
                return new ValidationResult(obj, ValidationResult.ResultValues.Failed, this.GetType().Name + " : \n" + message);
            }

            // Reached only when the element scan and every check succeeded.
            return ValidationResult.Passed;
        }

        /// <summary>
        /// Like the targeting, collision, mover, production-loadout and produce-tech checks below,
        /// this returns true without reading the blueprint or touching the message.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ValidateGarrison(EntityBlueprint obj, ref string message)
        {
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ValidateProjectileBlueprint(EntityBlueprint obj, ref string message)
        {
            // A projectile blueprint must also carry TargetFilterAttributes, through its
            // TargetingAttributes element.
            bool hasProjectile = obj.ContainsType<ProjectileAttributes>();
            if (hasProjectile)
            {
                // The null-conditional lookups make a missing TargetingAttributes element, a
                // missing TargetFilters reference and an empty value all read as null, so all
                // three fail the same way.
                var targetFilterCheck = obj.FindElement<TargetingAttributes>()?.TargetFilters?.Value;
                if (targetFilterCheck == null)
                {
                    message = message + " This entity blueprint has the projectile attributes but it doesn't have the target filter attributes";
                    return false;
                }
            }

            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ValidateTargetingOrWeaponArrayBlueprint(EntityBlueprint obj, ref string message)
        {
            return true;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ValidateRTSCollisionBlueprint(EntityBlueprint obj, ref string message)
        {
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ValidateMoverAttributesBlueprint(EntityBlueprint obj, ref string message)
        {
            return true;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ValidateProductionLoadoutAttributes(EntityBlueprint obj, ref string message)
        {
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ValidateProduceTechAttributes(EntityBlueprint obj, ref string message)
        {
            return true;
        }
    }
}
