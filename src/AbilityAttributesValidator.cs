using System;
using System.Runtime.CompilerServices;
using System.Reflection;

using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Attributes;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    //------------------------------------------------------------------------
    // Validates AbilityAttributes
    // General:
    //      1) Each ability should have a TargetFilterAttributes that describes which entities/positions can be targeted 
    public class AbilityAttributesValidator : AttributeValidatorBase<AbilityAttributes>
    {
        // Some action->attribute type names
        private static readonly Type kStatefulPrincipalActionBaseType = typeof(StatefulPrincipalActionBase);

        // Some error messages
        private const string kPassiveAbilityCannotHaveManualInput = "Passive abilities cannot have TargetInputSource set to Manual";
        private const string kUseRangeLimitsFalseWhenGetInRangeToCastTrue = "UseRangeLimits cannot be false when GetInRangeToCast is true. ";
        private const string kMinRangeGreaterThanMaxRange = "MinimumRange cannot be greater than MaximumRange. ";
        private const string kApplicationTypeOnTargetWhenNoTarget = "ApplicationType cannot be RunActionOnTarget when TargetInput is NoTarget.";
        private const string kEntityOnlyFilterWhenApplicationTypeRunActionOnTarget = "Ability must have TargetType.Entity-only TargetFilterAttributes when ApplicationType is RunActionOnTarget.";
        private const string kMissingTargetFilterAttributesOnTargetedAndNotAutomaticAbility = "TargetFilterAttributes is required when TargetInput is not NoTarget, and TargetInputSource is Manual or Mixed";
        private const string kMissingTargetFinderAttributes = "AutomaticTargetFilterAttributes is required when AbilityTargetInput is Automatic or Mixed";
        private const string kRedundantTargetFilterAttributesOnNonTargetedAbility = "TargetFilterAttributes is not required when TargetInput is NoTarget";
        private const string kRedundantTargetFilterAttributesOnAutomaticAbility = "TargetFilterAttributes is not required when TargetInputSource is Automatic";
        private const string kRedundantAutomaticTargetFinderAttributesOnManualInput = "AutomaticTargetFinderAttributes is not required when TargetInputSource is Manual";
        private const string kRedundantAutomaticTargetFinderAttributesCasterTargetSelection = "AutomaticTargetFinderAttributes is not required when TargetSelection is Caster";
        private const string kMustBeNoTarget = "When Target Selection is set to Caster, Target Input must be NoTarget";
        private const string kCantBeNoTarget = "When Target Selection is set to InputTarget, Target Input can't be NoTarget";
        private const string kInvalidGetInRange = "GetInRangeToCast cannot be true when TargetInput is set to NoTarget.";
        private const string kStatefulEventTriggerActionIsStatelessFormat = "We only support stateful actions for ability event triggers but the action {0} is stateless";
        private const string kStartAndStopEventIDAreEqual = "The StartEventID and StopEventID are equal";
        private const string kUpkeepCostIntervalZero = "UpkeepCost interval must be greater than and not too close to zero.";
        private const string kOverriddenChannelTimeForCastAndHoldLifetime = "Cast Lifetime cannot be CastAndHold when UseChannelTimeOverride is true.";
        private const string kStartOrStopEventIDIsNone = "The StartEventID or StopEventID is set to None";
        private const string kAbilityIsCastWithoutInterruptAndContainsGoalAction = "CastWithoutInterrupting abilities should not have actions that create goals.";

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ValidationResult Validate(IAttributeDatabase attributeDb, AbilityAttributes obj)
        {
            if (obj.SubAbilityType == AbilitySubType.Passive && obj.AbilityTargetInput == AbilityTargetInput.Manual)
            {
                return new ValidationResult(obj, ValidationResult.ResultValues.Failed, String.Format(this.GetType().Name + " : \n" + kPassiveAbilityCannotHaveManualInput));
            }

            if (obj.GetInRangeToCast && obj.UseRangeLimits == false)
            {
                return new ValidationResult(obj, ValidationResult.ResultValues.Failed, this.GetType().Name + " : \n" + kUseRangeLimitsFalseWhenGetInRangeToCastTrue);
            }

            if (obj.UseMinimumRange && obj.UseRangeLimits == false)
            {
                return new ValidationResult(obj, ValidationResult.ResultValues.Failed, String.Format(this.GetType().Name + " : \n" + kUseRangeLimitsFalseWhenGetInRangeToCastTrue));
            }

            if (obj.MinimumRange > obj.MaximumRange)
            {
                return new ValidationResult(obj, ValidationResult.ResultValues.Failed, String.Format(this.GetType().Name + " : \n" + kMinRangeGreaterThanMaxRange));
            }

            if (obj.AbilityTargetInput == AbilityTargetInput.NoTarget && obj.ApplicationType == AbilityApplicationType.RunActionOnTarget)
            {
                return new ValidationResult(obj, ValidationResult.ResultValues.Failed, this.GetType().Name + " : \n" + kApplicationTypeOnTargetWhenNoTarget);
            }

            if (obj.TargetFilterAttributes != null)
            {
                if (obj.AbilityTargetInput == AbilityTargetInput.NoTarget)
                {
                    #if CARBON_DEVELOPER
                    Console.WriteLine(obj.ID + ": " + kRedundantTargetFilterAttributesOnNonTargetedAbility);
                    #endif
                }

                if (obj.ApplicationType == AbilityApplicationType.RunActionOnTarget && obj.TargetFilterAttributes.CompiledTargetableEntityAllianceFlags == AllianceFlags.PositionTargetFlags)
                {
                    return new ValidationResult(obj, ValidationResult.ResultValues.Failed, this.GetType().Name + " : \n" + kEntityOnlyFilterWhenApplicationTypeRunActionOnTarget);
                }

                var filterResult = obj.TargetFilterAttributes.Validate();

                if (filterResult.Result == ValidationResult.ResultValues.Failed)
                {
                    return filterResult;
                }
            }
            else
            {
                if (obj.AbilityTargetInput != AbilityTargetInput.NoTarget &&
                    obj.AbilityTargetInput != AbilityTargetInput.Automatic)
                {
                    return new ValidationResult(obj, ValidationResult.ResultValues.Failed, this.GetType().Name + " : \n" + kMissingTargetFilterAttributesOnTargetedAndNotAutomaticAbility);
                }
                else
                {
                    #if CARBON_DEVELOPER
                    Console.WriteLine(obj.ID + ": " + kRedundantTargetFilterAttributesOnAutomaticAbility);
                    #endif
                }
            }
            // if it's an automatic or mixed ability
            if (obj.AbilityTargetInput == AbilityTargetInput.Automatic ||
                obj.AbilityTargetInput == AbilityTargetInput.Mixed)
            {
                if (obj.AutomaticTargetFilterAttributes != null)
                {
                    if (obj.AbilityTargetInput == AbilityTargetInput.Automatic &&
                        obj.AbilityTargeting.TargetSelection == AbilityTargetSelection.Self)
                    {
                        #if CARBON_DEVELOPER
                        Console.WriteLine(obj.ID + ": " + kRedundantAutomaticTargetFinderAttributesCasterTargetSelection);
                        #endif
                    }

                    var finderResult = obj.AutomaticTargetFilterAttributes.Validate();

                    if (finderResult.Result == ValidationResult.ResultValues.Failed)
                    {
                        return finderResult;
                    }
                }
                else
                {
                    return new ValidationResult(obj, ValidationResult.ResultValues.Failed, this.GetType().Name + " : \n" + kMissingTargetFinderAttributes);
                }
            }
            else
            {
                if (obj.AutomaticTargetFilterAttributes != null)
                    #if CARBON_DEVELOPER
                    Console.WriteLine(obj.ID + ": " + kRedundantAutomaticTargetFinderAttributesOnManualInput);
                    #else
                    ;
                    #endif
            }

            if (obj.AbilityTargeting.TargetSelection == AbilityTargetSelection.Self && obj.AbilityTargetInput != AbilityTargetInput.NoTarget)
            {
                return new ValidationResult(obj, ValidationResult.ResultValues.Failed, this.GetType().Name + " : \n" + kMustBeNoTarget);
            }

            if (obj.AbilityTargeting.TargetSelection == AbilityTargetSelection.InputTarget && obj.AbilityTargetInput == AbilityTargetInput.NoTarget)
            {
                return new ValidationResult(obj, ValidationResult.ResultValues.Failed, this.GetType().Name + " : \n" + kCantBeNoTarget);
            }

            if (obj.GetInRangeToCast && obj.AbilityTargetInput == AbilityTargetInput.NoTarget)
            {
                return new ValidationResult(obj, ValidationResult.ResultValues.Failed, this.GetType().Name + " : \n" + kInvalidGetInRange);
            }

            if (obj.ActionList.LifeTime.HasValue && obj.ActionList.LifeTime.Value < 0)
            {
                return new ValidationResult(obj, ValidationResult.ResultValues.Failed, this.GetType().Name + " : \n" + kUpkeepCostIntervalZero);
            }

            if (obj.ActionList.LifeTime == AbilityLifeTimeConstants.CastAndHoldLifeTime && obj.ActionList.UseChannelTimeOverride == true)
            {
                return new ValidationResult(obj, ValidationResult.ResultValues.Failed, this.GetType().Name + " : \n" + kOverriddenChannelTimeForCastAndHoldLifetime);
            }


            // This should never happen, but the EntityViewEventID.None is marked obsolete already, 
            // so lets make sure that we are backwards compatible for now and still support None option.
            if (obj.StopEventID == EntityViewEventID.None || obj.StartEventID == EntityViewEventID.None)
            {
                return new ValidationResult(obj, ValidationResult.ResultValues.Failed, this.GetType().Name + " : \n" + kStartOrStopEventIDIsNone);
            }

            if (obj.StartEventID == obj.StopEventID)
            {
                return new ValidationResult(obj, ValidationResult.ResultValues.Failed, this.GetType().Name + " : \n" + kStartAndStopEventIDAreEqual);
            }

            if (obj.CastType == AbilityCastType.CastWhileMoving &&
                obj.AbilityTargeting.CastInterruptPolicy == AbilityCastInterruptPolicy.NoInterrupts &&
                AbilityContainsGoalAction(obj))
            {
                return new ValidationResult(obj, ValidationResult.ResultValues.Failed, this.GetType().Name + " : \n" + kAbilityIsCastWithoutInterruptAndContainsGoalAction);
            }

            // Ability event triggers are only supported for stateful actions.
            foreach (AbilityEventTriggerEntry entry in obj.EventTriggerList.EventTriggers)
            {
                if (!IsGoalAction(entry.Actions.RefParse<ActionProviderBase>()))
                {
                    return new ValidationResult(obj, ValidationResult.ResultValues.Failed, this.GetType().Name + " : \n" +  String.Format(kStatefulEventTriggerActionIsStatelessFormat, entry.Actions.GetName()));
                }
            }

            return ValidationResult.Passed;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool AbilityContainsGoalAction(AbilityAttributes abilityAttributes)
        {
            for (int ie = 0; ie < abilityAttributes.ActionList.ActionSequence.Count; ++ie)
            {
                ActionExecutionElement ae = abilityAttributes.ActionList.ActionSequence[ie];

                for (int ia = 0; ia < ae.Actions.Count; ++ia)
                {
                    ActionObjectBase actionObject = ae.Actions[ia];
                    var actionProvider = actionObject.RefParse<ActionProviderBase>();

                    if (IsGoalAction(actionProvider))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsGoalAction(ActionProviderBase actionProvider)
        {
            foreach (Type type in actionProvider.GetActionAttributeTypes())
            {
                if (kStatefulPrincipalActionBaseType.IsAssignableFrom(type))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
