/*
 * Checks that a blueprint holding AbilityCollectionAttributes also has the elements its abilities
 * need. Goal-creating actions need AbilityOrdersAttributes, attack and attack-ground actions need
 * WeaponEntityArrayAttributes, and GetInRangeToCast needs MoverAttributes. Validate gathers the
 * blueprint's abilities into a static scratch collection only when one of those elements is
 * absent, runs ValidateAbilityAttributes on each ability, then clears the collection. Failures
 * append to the message passed by reference and turn the result false. The class has no validator
 * base and exposes only static methods.
 */
using System.Runtime.CompilerServices;

using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Attributes;
using Carbon.Simulation.Data;


namespace Carbon.Simulation
{
    //------------------------------------------------------------------------
    // Validates blueprint with AbilityCollectionAttributes
    // General: AbilityCollectionAttributes needs other attributes to work properly if the blueprint has abilities that can execute certain actions.
    public class EntityBlueprintWithAbilityAttributesValidator
    {
        /// <summary>
        /// Initial capacity of the scratch collection; the count can grow past it.
        /// </summary>
        private const int kExpectedNumOfAbilitiesPerUnit = 50; //With the new Ability Collection System, this can be very high because of passive abilities.

        // Ability validation scratch pad
        private static Collection<AbilityObjectBase> sAbilityCollectionScratchpad = new Collection<AbilityObjectBase>(kExpectedNumOfAbilitiesPerUnit);

        // Some error messages
        private const string kAbilityOrdersAttributesLargerActivationStage =
            "AbilityOrdersAttributes should have ActivationStage earlier/equal to the ActivationStage of AbilityCollectionAttributes. ";
        private const string kMissingAbilityOrdersAttributes = "Need AbilityOrdersAttributes for blueprint with ability executing a goal-creating action. ";
        private const string kAttackMissingWeaponEntityArrayAttributes = "Need WeaponEntityArrayAttributes for blueprint with ability executing AttackAction. ";
        private const string kAttackGroundMissingWeaponEntityArrayAttributes = "Need WeaponEntityArrayAttributes for blueprint with ability executing AttackGroundAction. ";
        private const string kMissingMoverAttributesFormat = "Need MoverAttributes for blueprint with ability {0} that has GetInRangeToCast set. ";

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool Validate(EntityBlueprint obj, ref string message)
        {
            bool result = true;

            // Without AbilityCollectionAttributes nothing is gathered and the block below is
            // skipped too, so the result stays true.
            if (!obj.ContainsType<AbilityCollectionAttributes>())
            {
            }
            else
            {
                bool hasAbilityOrdersAttributes = obj.ContainsType<AbilityOrdersAttributes>();
                bool hasWeaponEntityArrayAttributes = obj.ContainsType<WeaponEntityArrayAttributes>();
                bool hasMoverAttributes = obj.ContainsType<MoverAttributes>();

                // Ensure AbilityCollectionAttributes contains all the attributes that are needed
                if (!hasAbilityOrdersAttributes || !hasWeaponEntityArrayAttributes || !hasMoverAttributes)
                {
                    var singleCollectionAttributes = obj.GetElementByType<AbilityCollectionAttributes>();
                    // Abilities are gathered only when the blueprint lacks orders, weapon array or
                    // mover attributes; otherwise nothing can be missing. AddRangeUnique keeps one
                    // copy of each.
                    sAbilityCollectionScratchpad.AddRangeUnique(singleCollectionAttributes.CollectAbilities());
                }
            }

            // The scratch collection is static and shared by all calls. It is emptied at the end
            // of this block, so a blueprint that has all three elements leaves it empty and skips
            // the loop.
            if (obj.ContainsType<AbilityCollectionAttributes>() && sAbilityCollectionScratchpad.Count > 0)
            {
                // Read again here because the flags from the block above are out of scope.
                bool hasAbilityOrdersAttributes = obj.ContainsType<AbilityOrdersAttributes>();
                bool hasWeaponEntityArrayAttributes = obj.ContainsType<WeaponEntityArrayAttributes>();
                bool hasMoverAttributes = obj.ContainsType<MoverAttributes>();

                AbilityObjectBase curAbilityObject;
                for(int i = 0; i < sAbilityCollectionScratchpad.Count; i++)
                {
                    curAbilityObject = sAbilityCollectionScratchpad[i];
                    var curAbility = curAbilityObject.RefParse<AbilityAttributes>();
                    // Entries that do not parse as AbilityAttributes are skipped and do not affect
                    // the result.
                    if (curAbility == null)
                    {
                        continue;
                    }

                    // The call comes before && result, so every ability is checked and its
                    // failures are appended even after an earlier ability failed. With two failing
                    // abilities, the message holds both sets of text.
                    result = ValidateAbilityAttributes(curAbility, hasAbilityOrdersAttributes,
                                 hasWeaponEntityArrayAttributes, hasMoverAttributes, ref message) && result;
                    
                }

                // Cleared only on this path, so no ability from this blueprint remains for the
                // next call.
                sAbilityCollectionScratchpad.Clear();
            }

            return result;
        }

        /// <summary>
        /// Scans every action of every element in the ability's action sequence and returns true at
        /// the first one that parses as TSimActionProvider. An empty sequence returns false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool AbilityContainsAction<TSimActionProvider>(AbilityAttributes abilityAttributes)
            where TSimActionProvider : ActionProviderBase
        {
            for (int ie = 0; ie < abilityAttributes.ActionList.ActionSequence.Count; ++ie)
            {
                ActionExecutionElement ae = abilityAttributes.ActionList.ActionSequence[ie];

                for (int ia = 0; ia < ae.Actions.Count; ++ia)
                {
                    ActionObjectBase actionObject = ae.Actions[ia];

                    if (actionObject.RefParse<TSimActionProvider>() != null)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool ValidateAbilityAttributes(AbilityAttributes abilityAttributes, bool hasAbilityOrdersAttributes, bool hasWeaponEntityArrayAttributes, bool hasMoverAttributes, ref string message)
        {
            // Every check below runs even after one fails, so all missing elements for this
            // ability are appended in one pass.
            bool result = true;

            // Goal actions requires AbilityOrders attributes
            bool abilityHasGoalAction = AbilityAttributesValidator.AbilityContainsGoalAction(abilityAttributes as AbilityAttributes);
            // AbilityContainsGoalAction reports an action whose attribute types include a
            // StatefulPrincipalActionBase subtype. Such an ability needs AbilityOrdersAttributes
            // on the blueprint.
            if (abilityHasGoalAction && !hasAbilityOrdersAttributes)
            {
                message = message + " " + kMissingAbilityOrdersAttributes + " ";
                result = false;
            }

            // Attack actions requires WeaponEntityArray attributes
            bool abilityHasAttackAction = AbilityContainsAction<AttackActionProvider>(abilityAttributes as AbilityAttributes);
            bool abilityHasAttackGroundAction = AbilityContainsAction<AttackGroundActionProvider>(abilityAttributes as AbilityAttributes);

            // Attack and attack-ground actions are reported separately, so an ability with both
            // and no weapon array appends both messages.
            if (!hasWeaponEntityArrayAttributes && abilityHasAttackAction)
            {
                message = message + " " + kAttackMissingWeaponEntityArrayAttributes + " ";
                result = false;
            }

            if (!hasWeaponEntityArrayAttributes && abilityHasAttackGroundAction)
            {
                message = message + " " + kAttackGroundMissingWeaponEntityArrayAttributes + " ";
                result = false;
            }

            if (!hasMoverAttributes && abilityAttributes.GetInRangeToCast == true)
            {
                // The message names the ability by its AssetKey.
                message = message + " " + string.Format(kMissingMoverAttributesFormat, abilityAttributes.AssetKey) + " ";
                result = false;
            }

            return result;
        }
    }
}
