using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	/// <summary>
	/// Selection of ability helper methods.
	/// </summary>
	public static class AbilityHelpers
	{
		private static readonly Dictionary<Type, AbilityTriggerEventID> sFromAbilityStateMap;
		private static readonly Dictionary<Type, AbilityTriggerEventID> sToAbilityStateMap;
		
		/// <summary>
		/// Class constructor.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		static AbilityHelpers()
		{
			// Each map must hold every ability state type that has trigger events; a type missing
			// here makes the lookups below throw KeyNotFoundException.
			sFromAbilityStateMap = new Dictionary<Type, AbilityTriggerEventID>(8);
			sFromAbilityStateMap.Add(typeof(LockedAbilityState), AbilityTriggerEventID.OnLockedEnd);
			sFromAbilityStateMap.Add(typeof(IdleAbilityState), AbilityTriggerEventID.OnIdleEnd);
			sFromAbilityStateMap.Add(typeof(AutocastAbilityState), AbilityTriggerEventID.OnAutocastdEnd);
			sFromAbilityStateMap.Add(typeof(ApproachAbilityState), AbilityTriggerEventID.OnApproachEnd);
			sFromAbilityStateMap.Add(typeof(CastAbilityState), AbilityTriggerEventID.OnCastEnd);
			sFromAbilityStateMap.Add(typeof(ActivatedAbilityState), AbilityTriggerEventID.OnActivatedEnd);
			sFromAbilityStateMap.Add(typeof(CooldownAbilityState), AbilityTriggerEventID.OnCooldownEnd);
			sToAbilityStateMap = new Dictionary<Type, AbilityTriggerEventID>(8);
			sToAbilityStateMap.Add(typeof(LockedAbilityState), AbilityTriggerEventID.OnLockedBegin);
			sToAbilityStateMap.Add(typeof(IdleAbilityState), AbilityTriggerEventID.OnIdleBegin);
			sToAbilityStateMap.Add(typeof(AutocastAbilityState), AbilityTriggerEventID.OnAutocastBegin);
			sToAbilityStateMap.Add(typeof(ApproachAbilityState), AbilityTriggerEventID.OnApproachBegin);
			sToAbilityStateMap.Add(typeof(CastAbilityState), AbilityTriggerEventID.OnCastBegin);
			sToAbilityStateMap.Add(typeof(ActivatedAbilityState), AbilityTriggerEventID.OnActivatedBegin);
			sToAbilityStateMap.Add(typeof(CooldownAbilityState), AbilityTriggerEventID.OnCooldownBegin);
		}
		
		/// <summary>
		/// "Accumulate" the inventory costs of an ability for the supplied producer entity (the
		/// caster that pays them): one cost entry per activation cost of the ability, each
		/// naming its inventory, amount and the party that pays it (the producer or its
		/// commander).
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void AccumulateInventoryCostsForAbility<TEntity>(Entity<TEntity> producer, AbilityAttributes abilityAttributes, Collection<InventoryCostData> inventoryCostDataScratchpad)
			where TEntity : EntityType
		{
			// The scratchpad is not cleared here, so callers have to clear it first or the new
			// entries are appended after the old ones.
			if(abilityAttributes.InventoryCosts == null)
			{
				return;
			}
			for(var i=0; i<abilityAttributes.InventoryCosts.Count; ++i)
			{
				var inventoryCostData = new InventoryCostData(abilityAttributes.InventoryCosts[i]);
				inventoryCostDataScratchpad.Add(inventoryCostData);
			}
		}
		
		/// <summary>
		/// Get, if any, the blueprint to construct via the supplied ability.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static EntityBlueprint GetBlueprintToConstructForAbility(AbilityAttributes abilityAttributes)
		{
			// The blueprint is the one the ability's cast action constructs.
			var constructEntityEffectAttrs = abilityAttributes.OnCastActions?.Resolved as ConstructActionProvider;
			// Both a missing action and a missing blueprint give null, so callers need only a
			// single null check.
			if(constructEntityEffectAttrs == null
				|| constructEntityEffectAttrs.BlueprintToConstruct == null)
			{
				return null;
			}
			return constructEntityEffectAttrs.BlueprintToConstruct;
		}

		/// <summary>
		/// Validate ability activation requirements for a caster against the
		/// supplied target.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool ValidateAbilityActivationRequirements<TEntity>(RequirementValidator<TEntity> requirementValidator, Entity<TEntity> casterEntity, Entity<TEntity> issuingCommander, Target<TEntity> target, AbilityAttributes abilityAttrs, bool clearFailureReasons=true)
			where TEntity : EntityType
		{
			return
				ValidateAbilityRequirementForCaster(
					requirementValidator,
					casterEntity,
					issuingCommander,
					target,
					abilityAttrs.ActivationRequirement,
					clearFailureReasons);
		}
		
		/// <summary>
		/// Validate autocast ability activation requirements for a caster
		/// against the supplied target.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool ValidateAutocastAbilityActivationRequirements<TEntity>(RequirementValidator<TEntity> requirementValidator, Entity<TEntity> casterEntity, Entity<TEntity> issuingCommander, Target<TEntity> target, AbilityAttributes abilityAttrs, bool clearFailureReasons=true)
			where TEntity : EntityType
		{
			return
				ValidateAbilityRequirementForCaster(
					requirementValidator,
					casterEntity,
					issuingCommander,
					target,
					abilityAttrs.AutocastActivationRequirement,
					clearFailureReasons);
		}
		
		/// <summary>
		/// Validate context ability requirements for a caster against the
		/// supplied target.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool ValidateContextAbilityRequirement<TEntity>(RequirementValidator<TEntity> requirementValidator, ContextAbilityAttributes contextAbility, Entity<TEntity> casterEntity, Target<TEntity> abilityTarget, Entity<TEntity> issuingCommander)
			where TEntity : EntityType
		{
			return
				ValidateAbilityRequirementForCaster(
					requirementValidator,
					casterEntity,
					issuingCommander,
					abilityTarget,
					contextAbility.CasterRequirement);
		}
		
		/// <summary>
		/// Validate ability requirements for a caster against the supplied
		/// target.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool ValidateAbilityRequirementForCaster<TEntity>(RequirementValidator<TEntity> requirementValidator, Entity<TEntity> casterEntity, Entity<TEntity> issuingCommander, Target<TEntity> target, RequirementBase requirement, bool clearFailureReasons=true)
			where TEntity : EntityType
		{
			// No requirement is met by every caster.
			if(requirement == null)
			{
				return true;
			}
			if(clearFailureReasons)
			{
				requirementValidator.FailureReasons.Clear();
			}
			// The caster is the subject, checked for the issuing commander.
			return requirementValidator.CheckRequirementsSatisfied(new RequirementContext<TEntity>(casterEntity, issuingCommander), requirement);
		}
		
		/// <summary>
		/// Get the event identifier for the supplied ability state type if the
		/// supplied state type is an "FROM" state.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static AbilityTriggerEventID GetEventIDForFromAbilityState(Type fromState)
		{
			// The indexer throws for a state type that is not in the map; it does not return a
			// default.
			return sFromAbilityStateMap[fromState];
		}

		/// <summary>
		/// Get the event identifier for the supplied ability state type if the
		/// supplied state type is an "TO" state.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static AbilityTriggerEventID GetEventIDForToAbilityState(Type toState)
		{
			return sToAbilityStateMap[toState];
		}

		/// <summary>
		/// Get the first target from an ability that has targets, if any.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Target<Sim> GetFirstTarget(Entity<Sim> casterEntity, Ability ability)
		{
			var abilityCastInput = GetAbilityCastInputForAbilityState(ability);
			var targets = abilityCastInput.Targets;
			if(targets.Count == 0)
			{
				// With no recorded targets, a fresh target pointing at the caster itself is
				// returned.
				return Target<Sim>.Create(casterEntity);
			}
			return targets[0];
		}

		/// <summary>
		/// Get the ability cast input for an ability currently being ticked.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static AbilityCastInput GetAbilityCastInputForAbilityState(Ability ability)
		{
			// This reads the input the ability casts with, not the most recent request.
			return ability.InUseCastInput;
		}
	} // class AbilityHelpers
} // namespace Carbon.Simulation
