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
			// Each map must hold every ability state type; a type missing here makes the lookups
			// below throw KeyNotFoundException.
			sFromAbilityStateMap = new Dictionary<Type, AbilityTriggerEventID>(11);
			sFromAbilityStateMap.Add(typeof(LockedAbilityState), AbilityTriggerEventIdentifiers.OnLeaveLockedState);
			sFromAbilityStateMap.Add(typeof(ExpandedAbilityState), AbilityTriggerEventIdentifiers.OnLeaveExpandedState);
			sFromAbilityStateMap.Add(typeof(ReadyAbilityState), AbilityTriggerEventIdentifiers.OnLeaveReadyState);
			sFromAbilityStateMap.Add(typeof(CastAbilityState), AbilityTriggerEventIdentifiers.OnLeaveCastState);
			sFromAbilityStateMap.Add(typeof(ToggledOnAbilityState), AbilityTriggerEventIdentifiers.OnLeaveToggledOnState);
			sFromAbilityStateMap.Add(typeof(ToggledOffAbilityState), AbilityTriggerEventIdentifiers.OnLeaveToggledOffState);
			sFromAbilityStateMap.Add(typeof(UpkeepPayingAbilityState), AbilityTriggerEventIdentifiers.OnLeaveUpkeepPayingState);
			sFromAbilityStateMap.Add(typeof(EnabledAbilityState), AbilityTriggerEventIdentifiers.OnLeaveEnabledState);
			sFromAbilityStateMap.Add(typeof(DisabledAbilityState), AbilityTriggerEventIdentifiers.OnLeaveDisabledState);
			sFromAbilityStateMap.Add(typeof(StatelessAbilityState), AbilityTriggerEventIdentifiers.OnLeaveStatelessState);
			sToAbilityStateMap = new Dictionary<Type, AbilityTriggerEventID>(11);
			sToAbilityStateMap.Add(typeof(LockedAbilityState), AbilityTriggerEventIdentifiers.OnEnterLockedState);
			sToAbilityStateMap.Add(typeof(ExpandedAbilityState), AbilityTriggerEventIdentifiers.OnEnterExpandedState);
			sToAbilityStateMap.Add(typeof(ReadyAbilityState), AbilityTriggerEventIdentifiers.OnEnterReadyState);
			sToAbilityStateMap.Add(typeof(CastAbilityState), AbilityTriggerEventIdentifiers.OnEnterCastState);
			sToAbilityStateMap.Add(typeof(ToggledOnAbilityState), AbilityTriggerEventIdentifiers.OnEnterToggledOnState);
			sToAbilityStateMap.Add(typeof(ToggledOffAbilityState), AbilityTriggerEventIdentifiers.OnEnterToggledOffState);
			sToAbilityStateMap.Add(typeof(UpkeepPayingAbilityState), AbilityTriggerEventIdentifiers.OnEnterUpkeepPayingState);
			sToAbilityStateMap.Add(typeof(EnabledAbilityState), AbilityTriggerEventIdentifiers.OnEnterEnabledState);
			sToAbilityStateMap.Add(typeof(DisabledAbilityState), AbilityTriggerEventIdentifiers.OnEnterDisabledState);
			sToAbilityStateMap.Add(typeof(StatelessAbilityState), AbilityTriggerEventIdentifiers.OnEnterStatelessState);
		}
		
		/// <summary>
		/// "Accumulate" the population costs of an ability with population
		/// investment cost. Being "accumulated" means we will add the amount of
		/// budget allocation of the supplied ability to the amount of budget
		/// allocation of the population inventory.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void AccumulatePopulationCostForAbility(AbilityAttributes abilityAttributes, Collection<InventoryCostData> inventoryCostDataScratchpad, InventoryAttributes populationInventoryAttributes)
		{
			InventoryCostData costData;
			inventoryCostDataScratchpad.Clear();
			decimal accumulatedBudgetAllocation = 0M;
			for(var i=0; i<abilityAttributes.InvestmentInventoryCosts.Count; ++i)
			{
				costData = abilityAttributes.InvestmentInventoryCosts[i];
				// All population-related costs are merged into one cost based on the population
				// inventory's own allocation. For example, a base of 10 and two costs of 2 and 3
				// give 15.
				if(costData.InventoryAttributes.PopulationCapacityRelated)
				{
					//// if we're here, we can proceed with our typical behavior
					//// great, we have a cost that's population related!

					if(accumulatedBudgetAllocation == 0M)
					{
						//// if we're here, this is the first time all step we have
						//// found a population cost that we're to "accumulate"
						
						//// start building up the accumulation!
						accumulatedBudgetAllocation = populationInventoryAttributes.BudgetAllocation;
					}

					//// add to the accumulation!
					accumulatedBudgetAllocation += costData.InventoryAttributes.BudgetAllocation;
				}
			}//// for i
			
            // With no population-related cost, no merged entry is added and the list holds only
            // the other investment costs.
            if(accumulatedBudgetAllocation != 0)
            {
	            //// if we're here, there was at least one population-related
	            //// investment cost
	            
				populationInventoryAttributes.SetBudgetAllocation(accumulatedBudgetAllocation);
				// The population inventory attributes are changed in place, so the change is
				// visible to every other user of the same object.
				populationInventoryAttributes.SetAllDirty();
				costData = InventoryCostData.GetAvailable();
				costData.Setup(populationInventoryAttributes);
				costData.BudgetAllocationOverride = accumulatedBudgetAllocation;
				inventoryCostDataScratchpad.Add(costData);
			}
			
			//// now, add the remaining investment costs
			for(var i=0; i<abilityAttributes.InvestmentInventoryCosts.Count; ++i)
			{
				costData = abilityAttributes.InvestmentInventoryCosts[i];
				if(costData.InventoryAttributes.PopulationCapacityRelated)
				{
					//// skip population capacity-related investments, as we
					//// consolidated these into one investment above!
					continue;
				}
				inventoryCostDataScratchpad.Add(costData);
			}
		}
		
		/// <summary>
		/// "Accumulate" the inventory investment costs of an ability, whose
		/// associated inventory requirements match those of the supplied
		/// producer entity. Being "accumulated" means we will add the amount of
		/// budget allocation of the relevant associated inventory to the amount
		/// of accumulated budget allocation of the producer entity itself.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void AccumulateInventoryCostsForAbility<TEntity>(Entity<TEntity> producer, AbilityAttributes abilityAttributes, Collection<InventoryCostData> inventoryCostDataScratchpad)
			where TEntity : EntityType
		{
			InventoryCostData originalInventoryCostData;
			// These locals are captured by the callbacks, so each cost reads the value set by the
			// most recent GetProducerInventory callback.
			decimal overrideBudgetAllocation = 0M;
			Entity<TEntity> inventoryEntity;
			// The scratchpad is not cleared here, so callers have to clear it first or the new
			// entries are appended after the old ones.
			producer.ReadInventory(
				inventory =>
				{
					for(var i=0; i<abilityAttributes.InvestmentInventoryCosts.Count; ++i)
					{
						originalInventoryCostData = abilityAttributes.InvestmentInventoryCosts[i];
						inventory.GetProducerInventory(
							inventories =>
							{
								var found = 
									inventories.FindEntityWithInventory(
										originalInventoryCostData.InventoryAttributes,
										out inventoryEntity);
								// When a matching inventory is found, the override is the total
								// capacity; otherwise it is the free space left.
								overrideBudgetAllocation =
									found
									? inventories.SumCapacities()
									: inventories.SumFreeSpace();
							});
						var inventoryAttributes = originalInventoryCostData.InventoryAttributes;
						// The cost's own inventory attributes are changed in place with the
						// override before being wrapped in a pooled cost entry.
						inventoryAttributes.SetBudgetAllocation(overrideBudgetAllocation);
						inventoryAttributes.SetAllDirty();
						var inventoryCostData = InventoryCostData.GetAvailable();
						inventoryCostData.Setup(inventoryAttributes);
						inventoryCostData.BudgetAllocationOverride = overrideBudgetAllocation;
						inventoryCostDataScratchpad.Add(inventoryCostData);
					}
				});
		}
		
		/// <summary>
		/// Get, if any, the blueprint to construct via the supplied ability.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static EntityBlueprint GetBlueprintToConstructForAbility(AbilityAttributes abilityAttributes)
		{
			var constructEntityEffectAttrs = abilityAttributes.GetEffect<ConstructEntityEffectAttributes>();
			// Both a missing and an already released blueprint give null, so callers need only a
			// single null check.
			if(constructEntityEffectAttrs.EntityBlueprint == null
				|| constructEntityEffectAttrs.EntityBlueprint.IsReleased)
			{
				return null;
			}
			return constructEntityEffectAttrs.EntityBlueprint;
		}

		/// <summary>
		/// Get, if any, the blueprint to produce via the supplied ability.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static EntityBlueprint GetBlueprintToProduceForAbility(AbilityAttributes abilityAttributes)
		{
			var produceEntityEffectAttrs = abilityAttributes.GetEffect<ProduceEntityEffectAttributes>();
			if(produceEntityEffectAttrs.EntityBlueprint == null
				|| produceEntityEffectAttrs.EntityBlueprint.IsReleased)
			{
				return null;
			}
			return produceEntityEffectAttrs.EntityBlueprint;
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
					abilityAttrs.ActivationRequirements.Requirement,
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
					abilityAttrs.AutocastRequirements,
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
					contextAbility.RequirementAttributes.Requirement);
		}
		
		/// <summary>
		/// Validate ability requirements for a caster against the supplied
		/// target.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool ValidateAbilityRequirementForCaster<TEntity>(RequirementValidator<TEntity> requirementValidator, Entity<TEntity> casterEntity, Entity<TEntity> issuingCommander, Target<TEntity> target, RequirementBase requirement, bool clearFailureReasons=true)
			where TEntity : EntityType
		{
			return requirementValidator.ValidateRequirementForCaster(casterEntity, issuingCommander, target, requirement, clearFailureReasons);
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
				return new Target<Sim>(casterEntity);
			}
			return targets[0];
		}

		/// <summary>
		/// Get the ability cast input for an ability currently being ticked.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static AbilityCastInput GetAbilityCastInputForAbilityState(Ability ability)
		{
			// This reads the input held by the ability's cast state, not the pending input held on
			// the ability.
			var castAbilityState = ability.GetStateOfType<CastAbilityState>();
			return castAbilityState.AbilityCastInput;
		}
	} // class AbilityHelpers
} // namespace Carbon.Simulation
