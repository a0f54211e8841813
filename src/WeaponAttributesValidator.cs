using System;
using System.Linq;
using System.Runtime.CompilerServices;

using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Attributes;
using Carbon.Simulation.Data;
using Symphony3D;

namespace Carbon.Simulation
{
    public class WeaponAttributesValidator : AttributeValidatorBase<WeaponAttributes>
    {
        // Some error messages
        private const string kShotOperatorNone = "Operator cannot be None if Amount is non zero. ";
        private const string kMinRangeGreaterThanMaxRange = "MinRange cannot be greater than MaxRange. ";
        private const string kZeroFrequencyAndBurstTime = "BurstTime cannot be approx. zero when Frequency is zero (infinite loop). ";
        private const string kZeroDurations = "WindupTime, BurstTime, CooldownTime, and ReloadTime cannot ALL be approx. zero when Frequency is one (infinite loop). ";
        private const string kFunctionlessWeaponFormat = "{0}: Weapon should at least have a positive Amount, an OnHitAction or an AreaOfEffect configured to perform an ActionToExecute; otherwise it does nothing.";
        private const string kRedundantActionToExecuteForAOE = "ActionToExecute for weapon's AreaOfEffect won't be used unless an AreaOfEffectAttributes is specified.";
        private const string kZeroAttackRate = "AttackRate cannot be approx. zero (infinite loop).";
        private const string kMaximumOnePivotBoneBinding = "Cannot have more than one binding for a Pivot bone";



        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ValidationResult Validate(IAttributeDatabase attributeDb, WeaponAttributes obj)
        {
            if (obj.Amount.HasValue && obj.Amount != 0)
            {
                if (obj.Operator == OperationType.None)
                {
                    return new ValidationResult(obj, ValidationResult.ResultValues.Failed, this.GetType().Name + " : \n" + kShotOperatorNone);

                }

                if (obj.MinRange > obj.MaxRange)
                {
                    return new ValidationResult(obj, ValidationResult.ResultValues.Failed, this.GetType().Name + " : \n" + kMinRangeGreaterThanMaxRange);
                }
            }

            if (Static.ApproxEq(obj.AttackRate, 0f))
            {
                return new ValidationResult(obj, ValidationResult.ResultValues.Failed, this.GetType().Name + " : \n" + kZeroAttackRate);
            }

            if (Static.ApproxEq(obj.Frequency, 0f) && Static.ApproxEq(obj.BurstTime, 0f))
            {
                return new ValidationResult(obj, ValidationResult.ResultValues.Failed, this.GetType().Name + " : \n" + kZeroFrequencyAndBurstTime);
            }

            if (Static.ApproxEq(obj.Frequency, 1f)
                && Static.ApproxEq(obj.WindupTime, 0f)
                && Static.ApproxEq(obj.BurstTime, 0f)
                && Static.ApproxEq(obj.CooldownTime, 0f)
                && Static.ApproxEq(obj.ReloadTime, 0f))
            {
                return new ValidationResult(obj, ValidationResult.ResultValues.Failed, this.GetType().Name + " : \n" + kZeroDurations);
            }

            // This is no longer an error. 
            if (obj.OnHitAction.Value == null && obj.AreaOfEffect.Value == null)
            {
                string objName;
                #if CARBON_DEVELOPER
                objName = obj.AssetKey;
                #else
                objName = "Weapon";
                #endif

                if (!obj.Amount.HasValue || obj.Amount.Value == 0)
                    #if CARBON_DEVELOPER
                    Console.WriteLine(this.GetType().Name + " : \n"  + String.Format(kFunctionlessWeaponFormat, objName));
                    #endif
                    ;
            }
            else if (obj.AreaOfEffect.Value != null && obj.AreaOfEffect.Value.AreaOfEffectAttributes == null)
            {
                if (obj.AreaOfEffect.Value.ActionToExecute != null)
                {
                {
                    return new ValidationResult(obj, ValidationResult.ResultValues.Failed, this.GetType().Name + " : \n" + kRedundantActionToExecuteForAOE);
                }
                }
            }

            if (obj.ShootingLocator != null)
            {
                bool pivotExists = false;

                for (int i = 0; i < obj.ShootingLocator.Bindings.Count; ++i)
                {
                    var binding = obj.ShootingLocator.Bindings[i];

                    if (binding.BoneID.ToLower() == "pivot")
                    {
                        if (pivotExists == false)
                        {
                            pivotExists = true;
                        }
                        else
                        {
                            return new ValidationResult(obj, ValidationResult.ResultValues.Failed, this.GetType().Name + " : \n" + kMaximumOnePivotBoneBinding);
                        }
                    }
                }
            }

            #if CARBON_DEVELOPER
            if (!(obj is PortableWeaponAttributes) && obj.Amount.HasValue && obj.Amount > 0 && !Static.ApproxEq(obj.AttackRate, 0f))
            {
                float trueAttackRate = 1.0f / obj.AttackRate;
                float trueBurstTime = obj.Amount.Value * trueAttackRate;

                if (!Static.ApproxEq(trueBurstTime, obj.BurstTime))
                {
                    Console.WriteLine($"(Weapon Attribute Name: {obj.Name}). The decision system, when it reads values from a DecisionWeaponStats object, it calculates time using BurstTime rather then interpolating from AttackRate and and a usage of a weapon (similarly to how we calculate BurstTime in the attribute settings of the weapon or the weapon panel widget in editor). This is merely a warning that both calculations should agree.");
                }
            }
            #endif

            return ValidationResult.Passed;
        }
   }
}
