/*
 * Checks an ability collection asset in three passes, each using state built by the first. The
 * first pass walks the lifetime-stage collections, rejecting a repeated lifespan, and feeds each
 * entry through ValidateAndAddAbilityEntry, which fills one set with every ability seen and
 * another with the persistent ones. The second pass requires each non-null context ability to be
 * in the first set. The third rejects null context entries, target requirements on ground entries
 * and more than one ground entry per context. The first failure returns; otherwise the asset
 * passes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Attributes;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class AbilityCollectionAttributesValidator : AttributeValidatorBase<AbilityCollectionAttributes>
    {
        // Validation error messages
        private const string kDuplicateLifetimeStageErrorMessage = "This asset has 2 or more of the ability collections using the {0} lifetime stage! Create just a single collection per lifetime stage";
        private const string kDuplicateAbilityErrorMessage = "The ability {0} is set to persist through the lifetime stage but there are 2 different copies of it in this AbilityCollectionAttributes";
        private const string kEmptyAbilityMessage = "You cannot have a null ability in an AbilityCollectionAttributes. ";
        private const string kContextAbilityMissing = "The ability {0} is in the ContextAbilityCollectionAttributes but not in the AbilityCollectionAttributes.";
        private const string kNullOnGroundContextAbilityEntry = "There is a null entry in the On Ground context ability collection";
        private const string kNullOnEntityContextAbilityEntry = "There is a null entry in the On Entity context ability collection";
        private const string kNullOnRallyContextAbilityEntry = "There is a null entry in the On Rally context ability collection";
        private const string kTargetRequirementForOnGroundContextAbility = "Target Requirement for on ground context ability is not supported.";
        private const string kMoreThanOneGroundAbility = "Only one ground ability is supported since we don't support requirements for positions.";

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ValidationResult Validate(IAttributeDatabase attributeDb, AbilityCollectionAttributes obj)
        {
            // Holds every non-null ability from the lifetime collections. The context-ability pass
            // looks entries up here, so this set must be complete before that pass starts.
            HashSet<AbilityAttributes> abilities = new HashSet<AbilityAttributes>();
            // Holds the abilities already seen with Persistent set, across all collections, so a
            // second persistent copy anywhere is caught.
            HashSet<AbilityObjectBase> persistentAbilities = new HashSet<AbilityObjectBase>();

            for (int i = 0; i < obj.Collections.Count; i++)
            {
                var collection = obj.Collections[i];

                // Make sure each lifetime stage (i.e., birth, expiration, ...) only appears once
                for (int j = 0; j < i; j++)
                {
                    string outMessage;
                    // Each collection is compared with every earlier one, so lifespans A, B, A
                    // fail at i = 2, j = 0 and the message names A.
                    if (obj.Collections[j].Lifespan == collection.Lifespan)
                    {
                        outMessage = string.Format(kDuplicateLifetimeStageErrorMessage, collection.Lifespan);

                        return new ValidationResult(obj, ValidationResult.ResultValues.Failed, this.GetType().Name + " : \n" + outMessage);
                    }
                }

                // A persistent ability appearing twice anywhere across the collections fails.
                for (int j = 0; j < collection.Abilities.Count; j++)
                {
                    var ability = collection.Abilities[j];
                    string message;

                    // Entries are checked in list order and the first failing one stops
                    // validation. The failure is attached to the collection that holds the entry
                    // rather than to the whole asset.
                    if (!ValidateAndAddAbilityEntry(ability, abilities, persistentAbilities, out message))
                    {
                        return new ValidationResult(obj.Collections[i], ValidationResult.ResultValues.Failed, this.GetType().Name + " : \n" + message);
                    }
                }
            }

            //Check if there are any abilities that have been specified in Context Ability Collection but not in the Ability Collection itself.
            for (int i = 0; i < obj.ContextAbilities.Count; ++i)
            {
                var context = obj.ContextAbilities[i];
                // Context entries are looked up in the same set. A context ability that is not in
                // a lifetime collection is reported as missing.
                for (int j = 0; j < context.OnGround.Count; j++)
                {
                    var ability = context.OnGround[j];

                    string message;

                    // Null entries are skipped here and reported by the next loop instead, so a
                    // missing ability in an earlier context is reported before a null entry in a
                    // later one. The same test repeats for the OnEntity and OnRally lists below.
                    if (ability != null && !abilities.Contains(ability.Ability))
                    {
                        message = string.Format(kContextAbilityMissing, ability.Ability?.Name);
                        return new ValidationResult(obj.ContextAbilities[i], ValidationResult.ResultValues.Failed, this.GetType().Name + " : \n" + message);
                    }
                }

                for (int j = 0; j < context.OnEntity.Count; j++)
                {
                    var ability = context.OnEntity[j];
                    string message;

                    if (ability != null && !abilities.Contains(ability.Ability))
                    {
                        message = string.Format(kContextAbilityMissing, ability.Ability?.Name);
                        return new ValidationResult(obj.ContextAbilities[i], ValidationResult.ResultValues.Failed, this.GetType().Name + " : \n" + message);
                    }
                }

                for (int j = 0; j < context.OnRally.Count; j++)
                {
                    var ability = context.OnRally[j];
                    string message;

                    if (ability != null && !abilities.Contains(ability.Ability))
                    {
                        message = string.Format(kContextAbilityMissing, ability.Ability?.Name);
                        return new ValidationResult(obj.ContextAbilities[i], ValidationResult.ResultValues.Failed, this.GetType().Name + " : \n" + message);
                    }
                }
            }

            // Runs only after every context entry has been matched against the collections. Each
            // context is checked fully, list by list, before the next one.
            foreach (var context in obj.ContextAbilities)
            {
                foreach (var ability in context.OnGround)
                {
                    if (ability == null)
                    {
                        return new ValidationResult(obj, ValidationResult.ResultValues.Failed, this.GetType().Name + " : \n" + kNullOnGroundContextAbilityEntry);
                    }
                    else if (ability.TargetRequirement.GetTargetFilterAttributes() != null)
                    {
                        // An OnGround entry whose TargetRequirement yields any
                        // TargetFilterAttributes fails. Entity and rally entries are not checked
                        // for this.
                        return new ValidationResult(obj, ValidationResult.ResultValues.Failed, this.GetType().Name + " : \n" + kTargetRequirementForOnGroundContextAbility);
                    }
                }

                foreach (var ability in context.OnEntity)
                {
                    if (ability == null)
                    {
                        return new ValidationResult(obj, ValidationResult.ResultValues.Failed, this.GetType().Name + " : \n" + kNullOnEntityContextAbilityEntry);
                    }
                }

                foreach (var ability in context.OnRally)
                {
                    if (ability == null)
                    {
                        return new ValidationResult(obj, ValidationResult.ResultValues.Failed, this.GetType().Name + " : \n" + kNullOnRallyContextAbilityEntry);
                    }
                }

                // Counted after the null and requirement checks. A context with two valid ground
                // entries fails here, while one with a null ground entry fails earlier with the
                // null message.
                if (context.OnGround.Count > 1)
                {
                    return new ValidationResult(obj, ValidationResult.ResultValues.Failed, this.GetType().Name + " : \n" + kMoreThanOneGroundAbility);
                }
            }

            return ValidationResult.Passed;
        }


        /// <summary>
        /// Fails on a null Ability or on a persistent one already in persistentAbilities. The
        /// message is set only on failure. Every entry is recorded in abilities.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ValidateAndAddAbilityEntry(AbilityForLifetimeStageEntry abilityEntry, HashSet<AbilityAttributes> abilities, HashSet<AbilityObjectBase> persistentAbilities, out string message)
        {
            // Assigned up front so the out parameter is set on every path. On success it stays
            // empty.
            message = "";
            if (abilityEntry.Ability == null)
            {
                message = kEmptyAbilityMessage;
                return false;
            }

            bool result = true;
            // Recorded before the persistence check, so the context pass also sees abilities that
            // are not persistent.
            abilities.Add(abilityEntry.Ability);
            // Only a persistent entry whose ability is already in the persistent set fails. For
            // two entries of one ability: persistent then persistent fails on the second, while
            // persistent then non-persistent, or non-persistent then persistent, both pass.
            if (abilityEntry.Persistent && persistentAbilities.Contains(abilityEntry.Ability))
            {
                message += String.Format(kDuplicateAbilityErrorMessage, abilityEntry.Ability.Name);
                result = false;
            }

            if (abilityEntry.Persistent && abilityEntry.Ability != null)
            {
                // Added after the check, so the first persistent copy passes and only later copies
                // fail.
                persistentAbilities.Add(abilityEntry.Ability);
            }

            return result;
        }
    }
}
