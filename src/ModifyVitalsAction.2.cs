/*
 * Changes a target's health. It picks the largest weapon damage modifier that matches the target's
 * modifier at the same index, then scales the amount by efficiency and by a normalized modifier
 * from the event broadcaster. It applies one of several operators to the health value and
 * classifies the resulting hit. OnNewState sizes the modifier container to the weapon's modifier
 * count and OnReleaseStateContainer releases it. OnExecute forwards the state's missile entity and
 * value, together with the provider's attributes, to the static Execute.
 */
using System;
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Services;
using Carbon.Core.Utility;
using Carbon.Core.Utility.Logging;
using Carbon.Core.Utility.Profiler;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	public sealed partial class ModifyVitalsAction : AccessoryActionBase<ModifyVitalsAction.State, ModifyVitalsActionProvider>, IHitEventTrigger
	{
		#region Action Execution
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected sealed override void OnNewState(State state)
		{
			state.vitalsModifierContainer.AllocateRanges(data.attributes.weaponAttributes.weaponDamageModifiers.Length);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected sealed override void OnReleaseStateContainer(State state)
		{
			state.vitalsModifierContainer.ReleaseAllWithoutPool();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override ActionResult OnExecute(State state, Entity<Sim> principal, Target<Sim> accessory, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
		{
			// Execute action, pass sim from owner
			return Execute(principal, accessory, state.missileEntity, state.missileValue, data.attributes.efficiencyScalar, data.attributes.operation, data.attributes.canKill, data.attributes.weaponAttributes.weaponDamageModifiers, data.attributes.weaponAttributes.vitalsExclusionAttributes, gameSimulation.gameAttributes, this.gameSimulation.events.hitEvent, profiler);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static ActionResult Execute(Entity<Sim> principal, Target<Sim> accessory,
			Entity<Sim> damageSource, Real amount, Real efficiencyScalar, VitalsOperator damageOperator, bool canKill, WeaponDamageModifierAttributes[] weaponDamageModifiers, VitalsExclusionAttributes vitalsExclusionAttributes, GameAttributes gameAttributes, IEventBroadcaster eventBroadcaster, ScopeBasedProfiler<SimProfilerCategory> profiler)
		{
			// Check if entity is dead, if so skip damage
			if (accessory.entity == Entity<Sim>.Invalid)
			{
				// A target without a valid entity counts as success, with no effect and no
				// profiling.
				return ActionResult.Success();
			}

			profiler.Start(SimProfilerCategory.ApplyDamage);

			var hasDamageModifier = false;
			Real selectedDamageModifier = Real.One;
			var index = 0;

			// Compares the target's modifier at each index with the weapon's at the same index, so
			// both lists must be ordered alike; target entries beyond the weapon array are ignored.
			while (index < weaponDamageModifiers.Length && gameAttributes.TryGetWeaponDamageModifierAtIndex(accessory.entity.unstableLookupRef.attributes, index, out var damageModifierAttributes))
			{
				// Damage modifier exists
				if (damageModifierAttributes.damageModifierType == weaponDamageModifiers[index].damageModifierType)
				{
					// Select the highest damage modifier
					if (selectedDamageModifier <= damageModifierAttributes.damageModifier || !hasDamageModifier)
					{
						// The first matching entry is always taken, and later matches replace it
						// only if they are at least as large, so the largest match wins.
						selectedDamageModifier = damageModifierAttributes.damageModifier;
					}

					hasDamageModifier = true;
				}

				++index;
			}

			// Example: amount 40, efficiency 0.5 and a selected modifier of 1.5 give 30 before the
			// broadcaster's normalized modifier is applied.
			var missileDamage = efficiencyScalar * amount;

			if (hasDamageModifier)
			{
				missileDamage *= selectedDamageModifier;
			}

			ref var vitals = ref accessory.entity.unstableLookupRef.vitals;
			// Exclusions are refreshed from the weapon's exclusion attributes, and their health
			// part offsets the Subtract and Add changes below.
			var vitalsExclusions = vitals.UpdateVitalsExclusions(vitalsExclusionAttributes);

			missileDamage *= eventBroadcaster.GetNormalizedDamageModifierNextUpdate();

			ref var hitEvent = ref profiler.Start(SimProfilerCategory.ModifyVitalsActionHit);

			hitEvent.actionId = accessory.id;
			hitEvent.targetEntity = accessory.entity;
			hitEvent.sourceEntity = damageSource;
			hitEvent.hitType = HitEvent.HitType.Other;
			hitEvent.damageModifier = missileDamage;
			// The timestamp is one frame after the principal's most recently received sim frame.
			hitEvent.timestamp = principal.unstableLookupRef.recentlyReceivedSimFrame + 1;

			// The old health is kept so the hit type can be derived from the actual change.
			Real prevPrecisionHealth = vitals.health;

			var checkHealth = true;

			switch (damageOperator)
			{
				case VitalsOperator.Subtract:
					// Subtract lowers health by the damage minus the excluded health amount.
					vitals.healthVital.value -= missileDamage - vitalsExclusions.health;

					// Check if the Missile kills the entity, don't kill entity if the DamageMultiplier is 0, preventing kills from just falloffs
					if (!canKill && vitals.health < Real.Zero && missileDamage > Real.Zero)
					{
						// Without canKill, a positive hit that would leave health below zero is
						// clamped to a tiny positive value; zero or negative damage is not
						// clamped.
						vitals.healthVital.value = 0.00001f;
					}

					break;
				case VitalsOperator.Add:
					vitals.healthVital.value += missileDamage + vitalsExclusions.health;

					break;
				case VitalsOperator.Zero:
					// Zero, One and Invert ignore exclusions; Invert sets health to one minus the
					// damage.
					vitals.healthVital.value = 0;

					break;
				case VitalsOperator.One:
					vitals.healthVital.value = 1;

					break;
				case VitalsOperator.Invert:
					vitals.healthVital.value = 1 - missileDamage;

					break;
				default:
					debugLog.Error($"[{nameof(ModifyVitalsAction)}] Unknown {nameof(VitalsOperator)}: {damageOperator}");
					// An unknown operator leaves health unchanged and keeps the default Other hit
					// type.
					checkHealth = false;

					break;
			}

			if (checkHealth)
			{
				// Any health increase is a repair; a decrease or no change is classified as
				// critical.
				hitEvent.hitType = vitals.health - prevPrecisionHealth > Real.Zero ? HitEvent.HitType.Repair : HitEvent.HitType.Critical;
			}

			profiler.Stop(SimProfilerCategory.ModifyVitalsActionHit);
			profiler.Stop(SimProfilerCategory.ApplyDamage);

			return ActionResult.Success();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		HitEvent.HitType IHitEventTrigger.GetHitType() => data.attributes.operation == VitalsOperator.Add ? HitEvent.HitType.Repair : HitEvent.HitType.Critical;
		#endregion

		#region State Class
		public partial class State : ActionStateContainer
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			public override int GetChecksum()
			{
				// Returns a constant, so this state contributes the same checksum whatever its
				// contents.
				return 1;
			}
		}
		#endregion
	}
}
