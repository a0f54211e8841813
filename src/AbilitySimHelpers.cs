using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Data.Types;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pipeline;
using Carbon.Core.Pooling;
using Carbon.Simulation.Data;
using Circle = Carbon.Core.Numerics.Q64.Circle;


namespace Carbon.Simulation
{
	/// <summary>
	/// Selection of ability helpers specific to the simulation.
	/// </summary>
	public static class AbilitySimHelpers
	{
		/// <summary>
		/// An estimate of the number of tech requirements that can reasonably be
		/// associated with an ability.
		/// </summary>
		public const int kTechRequirementsEstimate = 4;

		private static SimRequirementValidator sRequirementValidator;
		private static Collection<InventoryCostData> sInventoryCostDataScratchpad;
		private static Collection<InventoryInvoice<Sim>> sInventoryInvoiceScratchpad;
		private static Collection<TechAttributes> sTechScratchpad;
		private static bool sInitialized;


		/// <summary>
		/// Initialize this helpers class.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void Initialize(SimRequirementValidator requirementValidator)
		{
			// Every static scratchpad below is shared by all callers, so these helpers are not
			// reentrant and must be initialised before first use.
			sRequirementValidator = requirementValidator;
			sInventoryCostDataScratchpad = new Collection<InventoryCostData>(32);
			sInventoryInvoiceScratchpad = new Collection<InventoryInvoice<Sim>>(7);
			sTechScratchpad = new Collection<TechAttributes>(kTechRequirementsEstimate);
			sInitialized = true;
		}

		/// <summary>
		/// Shutdown this helpers class.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void Shutdown()
		{
			sRequirementValidator = null;
			sInventoryCostDataScratchpad = null;
			sInventoryInvoiceScratchpad = null;
			sTechScratchpad = null;
			sInitialized = false;
		}

		/// <summary>
		/// Validate an ability.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool ValidateAbility(GameAttributes gameAttributes, Entity<Sim> issuingCommander, Entity<Sim> casterEntity, Collection<Target<Sim>> targets, Ability ability, AbilityRequirementsFilter requirementsFilter, bool manualInput, Dictionary<UpkeepCost,UpkeepCostTimer> upkeepCostTimers=null)
		{
			// The checks run from cheapest to costliest, ending with costs. Cost checks start
			// purchases, so they run only after everything else has passed.
			if(!ValidateToggleActivation(ability, requirementsFilter))
			{
				return false;
			}
			if(!ValidateAbilityLock(ability, requirementsFilter))
			{
				return false;
			}
			if(!ValidateAbilityCooldown(ability, requirementsFilter))
			{
				return false;
			}
			if(!ValidateAbilityRequirements(casterEntity, issuingCommander, targets, ability.AbilityAttributes, manualInput, requirementsFilter))
			{
				return false;
			}
			if(!ValidateAbilityCosts(casterEntity, issuingCommander, gameAttributes, ability, requirementsFilter, upkeepCostTimers))
			{
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Validate ability using a polished copy of the invoices.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool ValidateAbilityWithInvoices(GameAttributes gameAttributes, Entity<Sim> issuingCommander, Entity<Sim> casterEntity, Collection<Target<Sim>> targets, Ability ability, AbilityRequirementsFilter requirementsFilter, bool manualInput, Collection<InventoryInvoice<Sim>> abilityInvoices)
		{
			if(!ValidateToggleActivation(ability, requirementsFilter))
			{
				return false;
			}
			if(!ValidateAbilityLock(ability, requirementsFilter))
			{
				return false;
			}
			if(!ValidateAbilityCooldown(ability, requirementsFilter))
			{
				return false;
			}
			if(!ValidateAbilityRequirements(casterEntity, issuingCommander, targets, ability.AbilityAttributes, manualInput, requirementsFilter))
			{
				return false;
			}
			// The invoices are consumed from the front while being checked, so abilityInvoices is
			// emptied up to and including the first failing invoice.
			if(!ValidateAbilityCostsWithInvoices(gameAttributes, requirementsFilter, abilityInvoices))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Validate whether or not an ability's toggle activation requirements
		/// are met.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool ValidateToggleActivation(Ability ability, AbilityRequirementsFilter requirementsFilter)
		{
			if(requirementsFilter.HasFlag(AbilityRequirementsFilter.IgnoreToggleCheck))
			{
				return true;
			}
			if(ability.UsesToggle())
			{
				if(!ability.IsOn)
				{
					return false;
				}
			}
			return true;
		}
		
		/// <summary>
		/// Validate whether or not an ability's lock requirements are met.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool ValidateAbilityLock(Ability ability, AbilityRequirementsFilter requirementsFilter)
		{
			if(requirementsFilter.HasFlag(AbilityRequirementsFilter.IgnoreLockedCheck))
			{
				return true;
			}
			if(ability.Locked)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Validate whether or not an ability's cooldown requirements are met.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool ValidateAbilityCooldown(Ability ability, AbilityRequirementsFilter requirementsFilter)
        {
            if(requirementsFilter.HasFlag(AbilityRequirementsFilter.IgnoreCooldownCheck))
            {
                return true;
            }
            var cooldownState = ability.GetStateOfType<AbilityCooldownState>();
            // When IgnoreCooldownCheck is not set, the ability must have a cooldown state for this
            // lookup.
            if(cooldownState.Available == false)
            {
                return false;
            }
            return true;
        }

		/// <summary>
		/// Validate whether or not an ability's requirements are met.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool ValidateAbilityRequirements(Entity<Sim> casterEntity, Entity<Sim> issuingCommander, Collection<Target<Sim>> targets, AbilityAttributes abilityAttrs, bool manualInput, AbilityRequirementsFilter requirementsFilter)
		{
			if(!ValidateAbilityActivationRequirements(casterEntity, issuingCommander, targets, abilityAttrs, manualInput, requirementsFilter))
			{
				return false;
			}
			if(!ValidateAbilityUpkeepRequirements(casterEntity, issuingCommander, targets, abilityAttrs, requirementsFilter))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Validate whether or not an ability's activation requirements are met.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool ValidateAbilityActivationRequirements(Entity<Sim> casterEntity, Entity<Sim> issuingCommander, Collection<Target<Sim>> targets, AbilityAttributes abilityAttrs, bool manualInput, AbilityRequirementsFilter requirementsFilter)
		{
			// Targeting and the caster/commander requirement are checked together, so one filter
			// flag skips both.
			if(requirementsFilter.HasFlag(AbilityRequirementsFilter.IgnoreActivationRequirementCheck))
			{
				return true;
			}
			if(!TargetingRequirementsMet(casterEntity, issuingCommander, targets, abilityAttrs, manualInput))
			{
				return false;
			}
            if(!abilityAttrs.ActivationRequirements.Requirement.IsMetForCasterAndCommander(casterEntity, issuingCommander, sRequirementValidator.Simulation, sRequirementValidator.DataStore, sRequirementValidator.HashService, sRequirementValidator.RandomNumberGenerator))
            {
                return false;
            }
			return true;
		}

		/// <summary>
		/// Validate whether or not an ability's upkeep requirements are met.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool ValidateAbilityUpkeepRequirements(Entity<Sim> casterEntity, Entity<Sim> issuingCommander, Collection<Target<Sim>> targets, AbilityAttributes abilityAttrs, AbilityRequirementsFilter requirementsFilter)
		{
			if(requirementsFilter.HasFlag(AbilityRequirementsFilter.IgnoreUpkeepRequirementCheck))
			{
				return true;
			}
			for(var i=0; i<abilityAttrs.UpkeepRequirements.Count; ++i)
			{
                if(!abilityAttrs.UpkeepRequirements[i].IsMetForCasterAndCommander(casterEntity, issuingCommander, sRequirementValidator.Simulation, sRequirementValidator.DataStore, sRequirementValidator.HashService, sRequirementValidator.RandomNumberGenerator))
                {
                    return false;
                }
			}
			return true;
		}
		
		/// <summary>
		/// Validate whether or not an ability's costs are met.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool ValidateAbilityCosts(Entity<Sim> casterEntity, Entity<Sim> issuingCommander, GameAttributes gameAttributes, Ability ability, AbilityRequirementsFilter requirementsFilter, Dictionary<UpkeepCost,UpkeepCostTimer> upkeepCostTimers)
		{
			if(!ValidateAbilityActivationCosts(casterEntity, issuingCommander, gameAttributes, ability, requirementsFilter))
			{
				return false;
			}
			if(!ValidateAbilityUpkeepCosts(casterEntity, issuingCommander, gameAttributes, ability, requirementsFilter, upkeepCostTimers))
			{
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Validate whether or not an ability's activation costs are met.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool ValidateAbilityActivationCosts(Entity<Sim> casterEntity, Entity<Sim> issuingCommander, GameAttributes gameAttributes, Ability ability, AbilityRequirementsFilter requirementsFilter)
		{
			if(requirementsFilter.HasFlag(AbilityRequirementsFilter.IgnoreActivationCostCheck))
			{
				return true;
			}
			// Old invoices are cleared first so that the result reflects only this check. A failed
			// purchase leaves no invoice, which makes HasActivationInvoices return false.
			ability.ClearActivationInvoices();
			var informationProvider = gameAttributes.InformationProvider;
			casterEntity.ReadInventory(
				casterInventoryComponent =>
				{
					var costGroupOwner = informationProvider.GetAbilityCostGroupOwner(casterEntity, issuingCommander, ability.AbilityAttributes);
					
					var purchaseStatus =
						gameAttributes.GameContext.GetCombinedInventoryCostPurchase(
							ability.AbilityAttributes.ActivationInventoryCosts,
							costGroupOwner,
							DataBindingContext.DontCare,
							DataBindingContext.DontCare,
							ability.ActivationInvoices[0].Purchase);
					if(!purchaseStatus.Met)
					{
						return;
					}
					
					// Here the purchase is only initiated; finishing it happens elsewhere.
					ability.ActivationInvoices[0].Purchase.InitiatePurchase();
				});
			return ability.HasActivationInvoices();
		}

		/// <summary>
		/// Validate whether or not an ability's upkeep costs are met.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool ValidateAbilityUpkeepCosts(Entity<Sim> casterEntity, Entity<Sim> issuingCommander, GameAttributes gameAttributes, Ability ability, AbilityRequirementsFilter requirementsFilter, Dictionary<UpkeepCost,UpkeepCostTimer> upkeepCostTimers)
		{
			if(requirementsFilter.HasFlag(AbilityRequirementsFilter.IgnoreUpkeepCostCheck))
			{
				return true;
			}
			// A null timer dictionary means the ability has no upkeep, which counts as met.
			if(upkeepCostTimers == null)
			{
				return true;
			}
            foreach(var costTimer in upkeepCostTimers)
            {
                var upkeepCost = costTimer.Key;
                var costTimerValue = costTimer.Value;
                // Every check moves the timer forward, even if the cost check is later skipped or
                // fails, so checking has a side effect on upkeep timing.
                costTimerValue.NotifyCostTimerEvaluated();
                if(!costTimerValue.MeetsTimerInterval)
                {
                    continue;
                }
                casterEntity.ReadInventory(
                    casterInventoryComponent =>
                    {
						var informationProvider = gameAttributes.InformationProvider;
						var costGroupOwner = informationProvider.GetAbilityCostGroupOwner(casterEntity, issuingCommander, ability.AbilityAttributes);
						
                        var purchaseStatus =
							gameAttributes.GameContext.GetCombinedInventoryCostPurchase(
								upkeepCost.InventoryCosts,
								costGroupOwner,
								DataBindingContext.DontCare,
								DataBindingContext.DontCare,
								upkeepCost.AbilityUpkeepInvoice.Purchase);
						// An unmet upkeep purchase is skipped rather than failing validation, so
						// this method returns true once the null check and filter are passed.
						if(!purchaseStatus.Met)
						{
							return;
						}
						
                        upkeepCost.AbilityUpkeepInvoice.Purchase.InitiatePurchase();
                    });
            }
			return true;
		}
		
		/// <summary>
		/// Validate ability costs, using a polished copy of the invoices.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool ValidateAbilityCostsWithInvoices(GameAttributes gameAttributes, AbilityRequirementsFilter requirementsFilter, Collection<InventoryInvoice<Sim>> abilityInvoices)
		{
			if(requirementsFilter.HasFlag(AbilityRequirementsFilter.IgnoreActivationCostCheck))
			{
				return true;
			}
			while(abilityInvoices.Count != 0)
			{
				var abilityActivationInvoice = abilityInvoices.TakeFromFront();
				var purchaseStatus =
					gameAttributes.GameContext.GetCombinedInventoryCostPurchase(
						abilityActivationInvoice.Purchase.Transactions,
						DataBindingContext.DontCare,
						DataBindingContext.DontCare,
						DataBindingContext.DontCare,
						abilityActivationInvoice.Purchase);
				if(!purchaseStatus.Met)
				{
					return false;
				}
			}
			return true;
		}
		
		/// <summary>
		/// Pay ability upkeep costs.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void PayAbilityUpkeepCosts(Entity<Sim> casterEntity, Entity<Sim> issuingCommander, Ability ability, Dictionary<UpkeepCost,UpkeepCostTimer> upkeepCostTimers)
		{
            foreach(var costTimer in upkeepCostTimers)
            {
                var upkeepCost = costTimer.Key;
                var costTimerValue = costTimer.Value;
                // This advances the timers again, separately from ValidateAbilityUpkeepCosts, so
                // calling both in one tick advances them twice.
                costTimerValue.NotifyCostTimerEvaluated();
                if(costTimerValue.MeetsTimerInterval)
                {
                    upkeepCost.AbilityUpkeepInvoice.Purchase.FinishPurchase();
                }
            }
		}

		/// <summary>
		/// Validate whether or not an ability's targeting requirements are met.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool ValidateAbilityTargetingRequirements(Entity<Sim> casterEntity, Entity<Sim> issuingCommander, Collection<Target<Sim>> targets, Ability ability, AbilityRequirementsFilter requirementsFilter, bool manualInput)
		{
			// The tech scratchpad is shared with IsTechCompletedForAbility, so it is cleared
			// before every use.
			sTechScratchpad.Clear();

			if(!requirementsFilter.HasFlag(AbilityRequirementsFilter.IgnoreTechCheck))
			{
				var techComplete = true;
				ability.AbilityAttributes.GetAbilityRelevantTech(sTechScratchpad);
				// Tech is checked against the issuing commander's tree here, while
				// IsTechCompletedForAbility reads the tech tree of the ability owner.
				issuingCommander.ReadTechTree(
					techTree =>
					{
						for(int i = 0, iend = sTechScratchpad.Count; i < iend; i++)
						{
							if(!techTree.HasTech(sTechScratchpad[i]))
							{
								techComplete = false;
								return;
							}
						}
					});
				if(!techComplete)
				{
					return false;
				}
			}
			
			if(!requirementsFilter.HasFlag(AbilityRequirementsFilter.IgnoreRangeCheck))
            {
                // Range is checked only for automatic input. A missing first target gives the
                // default target from GetOrDefault.
                if(!manualInput)
                {
                    if(!RangeRequirementsMet(casterEntity, targets.GetOrDefault(0), ability.AbilityAttributes, manualInput))
                    {
                        return false;
                    }
                }
            }
			if(!requirementsFilter.HasFlag(AbilityRequirementsFilter.IgnoreTargetingCheck))
            {
                if(!ability.EffectAttributes.WhiteListCheck(casterEntity, targets))
                {
                    return false;
                }
            }
            return true;
		}
		
		/// <summary>
		/// Check whether a given set of targets meet an ability's targeting requirements.
		/// If an ability would cause its caster to move to be within range of an entity, it must "retry" in subsequent checks.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool TargetingRequirementsMet(Entity<Sim> casterEntity, Entity<Sim> issuingCommander, Collection<Target<Sim>> targets, AbilityAttributes abilityAttributes, bool manualInput)
		{
			var success =
				abilityAttributes.ActivationRequirements.Requirement.IsMetForTargets(
							casterEntity,
							issuingCommander,
							sRequirementValidator.Simulation,
							sRequirementValidator.DataStore,
							sRequirementValidator.HashService,
							sRequirementValidator.RandomNumberGenerator,
							targets);
			return success;
		}

		/// <summary>
		/// Check whether an entity is within a given range, accounting for circle bounds in the distance calculation.
		/// Distance is computed from the edge of the source and target entities.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool InMinMaxRange2D(Entity<Sim> fromEntity, Target<Sim> toTarget, Real minimumRange, Real maximumRange)
		{
			if (toTarget.IsPosition)
			{
				// For a position target, only the maximum range is applied, measured from the
				// caster's centre.
				var distanceSqrToTarget = Distance.Positions.DistanceSqr2D(fromEntity.Position2D, toTarget.Position2D);
				var maximumRangeSqr = maximumRange.Squared();
				var result = distanceSqrToTarget <= maximumRangeSqr;
				return result;
			}
			
			var fromEntityCircle = fromEntity.Circle;
			var minDistanceSqrToTarget = Real.Zero;
			if(minimumRange > Real.Zero)
			{
				var minTargetEntity = toTarget.AsEntity;
				// A null IsAlive counts as alive; only a target known to be dead is left out of
				// the minimum-range distance.
				if(minTargetEntity.IsAlive != (bool?)false)
				{
					var minTargetEntityCircle = minTargetEntity.Circle;
					var minimumDistanceSqr = minimumRange.Squared();
					minDistanceSqrToTarget = fromEntityCircle.DistanceSqr(minimumDistanceSqr, minTargetEntityCircle);
				}
			}

			var targetEntity = toTarget.AsEntity;
			var targetEntityCircle = targetEntity.Circle;
			var maximumDistanceSqr = maximumRange.Squared();
			var distanceSqrToTargetEntity = fromEntityCircle.DistanceSqr(maximumDistanceSqr, targetEntityCircle);
			// Note that the squared distances here are compared against the unsquared ranges.
			var result2 = distanceSqrToTargetEntity <= maximumRange && minDistanceSqrToTarget >= minimumRange;
			return result2;
		}
		
		/// <summary>
		/// Check whether a circle is within a given range of a target, accounting for circle bounds in the distance calculation.
		/// Distance is computed from the edge of the source circle and the target entity or position.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool InMinMaxRange2D(Circle fromCircle, Target<Sim> toTarget, Real minimumRange, Real maximumRange)
		{
			if (toTarget.IsPosition)
			{
				var distanceSqrToTarget = Distance.Positions.DistanceSqr2D(fromCircle.Position, toTarget.Position2D);
				var maximumRangeSqr = maximumRange.Squared();
				var result = distanceSqrToTarget <= maximumRangeSqr;
				return result;
			}

			var fromEntityCircle = fromCircle;
			var minDistanceSqrToTarget = Real.Zero;
			if(minimumRange > Real.Zero)
			{
				var minTargetEntity = toTarget.AsEntity;
				if(minTargetEntity.IsAlive != (bool?)false)
				{
					var minTargetEntityCircle = minTargetEntity.Circle;
					var minimumDistanceSqr = minimumRange.Squared();
					minDistanceSqrToTarget = fromEntityCircle.DistanceSqr(minimumDistanceSqr, minTargetEntityCircle);
				}
			}

			var targetEntity = toTarget.AsEntity;
			var targetEntityCircle = targetEntity.Circle;
			var maximumDistanceSqr = maximumRange.Squared();
			var distanceSqrToTargetEntity = fromEntityCircle.DistanceSqr(maximumDistanceSqr, targetEntityCircle);
			var result2 = distanceSqrToTargetEntity <= maximumRange && minDistanceSqrToTarget >= minimumRange;
			return result2;
		}

		/// <summary>
		/// Check whether a circle is within a given range of a circle.
		/// Distance is computed between the positions of both circles.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool InMinMaxRange2D(Circle fromCircle, Circle toCircle, Real minimumRange, Real maximumRange)
		{
			// Only the maximum range is used, measured centre to centre; the circles' radii and
			// minimumRange play no part.
			var distanceSqrToTarget = Distance.Positions.DistanceSqr2D(fromCircle.Position, toCircle.Position);
			var maximumRangeSqr = maximumRange.Squared();
			var result = distanceSqrToTarget <= maximumRangeSqr;
			return result;
		}

		/// <summary>
		/// Check whether an entity is within minimum and maximum range of a target.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool RangeRequirementsMet(Entity<Sim> casterEntity, Target<Sim> target, AbilityAttributes abilityAttributes, bool manualInput)
		{
			var range = abilityAttributes.GetTargetingRange();
			var minimumRange = range.MinimumEntityRange;
			var maximumRange = range.MaximumEntityRange;

			if(abilityAttributes.AbilityState == typeof(ExpandedAbilityState))
			{
				if(target.IsEntity)
				{
					var targetEntity = target.AsEntity;
					if(targetEntity.IsAlive != (bool?)false)
					{
						// For expanded abilities, the maximum range grows to at least the target's
						// radius plus one. For example, a range of 2 with a target radius of 4
						// becomes 5.
						maximumRange = maximumRange.Max(targetEntity.Circle.Radius + Real.One);
					}
				}
			}

			return InMinMaxRange2D(casterEntity, target, minimumRange, maximumRange);
		}

		/// <summary>
		/// Get the ability matching an ability object's attributes, if any.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Ability GetAbilityMatchingAttributes(Entity<Sim> casterEntity, AbilityAttributes abilityAttributes)
		{
			return casterEntity.GetAbility(abilityAttributes.AbilityID);
		}
		
		/// <summary>
		/// Check whether or not an ability owner has completed researching the
		/// tech associated with an ability.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool IsTechCompletedForAbility(Entity<Sim> abilityOwner, AbilityAttributes abilityAttributes)
		{
			bool techComplete = true;
			sTechScratchpad.Clear();
			abilityAttributes.GetAbilityRelevantTech(sTechScratchpad);
			abilityOwner.ReadTechTree(
				techTree =>
				{
					// With no relevant tech, the ability counts as researched.
					if(sTechScratchpad.Count == 0)
					{
						return;
					}
					for(int i = 0, iend = sTechScratchpad.Count; i < iend; i++)
					{
						if(!techTree.HasTech(sTechScratchpad[i]))
						{
							techComplete = false;
							return;
						}
					}
				});
			return techComplete;
		}
		
		/// <summary>
		/// Reset the cooldown for an entity by interrupting the existing
		/// cooldown.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void ResetCooldown(Entity<Sim> entity, EntityProcess<Sim,SimCreationPayload> entityProcess)
		{
		}

        /// <summary>
        /// Check whether an entity has a given ability.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasAbility(Entity<Sim> entity, AbilityCollectionComponent abilityCollectionComponent, AbilityObjectBase ability)
        {
            var doesHaveAbility = false;
            if (ability != null)
            {
                if (abilityCollectionComponent != null)
                {
                    doesHaveAbility = abilityCollectionComponent.GetAbility(ability.AbilityID) != null;
                }
            }
            return doesHaveAbility;
        }

		/// <summary>
		/// Force entity to face another target.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void TryMakeCasterFaceTarget(Entity<Sim> casterEntity, Target<Sim> targetToFace, IEventBroadcaster eventBroadcaster)
		{
			casterEntity.ReadView(
				casterView =>
				{
					if (casterView.CanTurn)
					{
						casterEntity.WriteMovement(
							casterMobilityComponent =>
							{
								var movementIntent = casterMobilityComponent.MovementIntent;
								movementIntent.SetTargetFacing(targetToFace, forEntity: true);
								var movementIntentEvent = MovementIntentEvent.GetEvent(casterEntity, movementIntent);
								eventBroadcaster.BroadcastEvent(movementIntentEvent);
								movementIntentEvent.ReleaseEvent();
							});
					}
				});
		}
		
		/// <summary>
		/// Stop entity from facing a target.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void StopCasterFromFacingTarget(Entity<Sim> casterEntity, IEventBroadcaster eventBroadcaster)
		{
			casterEntity.WriteMovement(
				casterMobilityComponent =>
				{
					var movementIntent = casterMobilityComponent.MovementIntent;
					movementIntent.SetTargetVelocity(Real.Zero, Facing.Zero, clearTargetFacing: true);
					var movementIntentEvent = MovementIntentEvent.GetEvent(casterEntity, movementIntent);
					eventBroadcaster.BroadcastEvent(movementIntentEvent);
					movementIntentEvent.ReleaseEvent();
				});
		}
		
		/// <summary>
		/// Forcibly terminate effects of an ability, alongside its current
		/// effectual state.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void TerminateAbilityEffects(Ability ability, IEventBroadcaster eventBroadcaster, bool undoCastAction)
		{
			var abilityAttrs = ability.AbilityAttributes;
			var ownerEntity = ability.OwnerEntity;
			
			ability.OriginalTarget.ReadData(
				originalAbilityTarget =>
				{
					// Exit effects are skipped only when undoing a cast whose first target still
					// equals the original target.
					if(!undoCastAction || !AbilityHelpers.GetFirstTarget(ownerEntity, ability).Equals(originalAbilityTarget))
					{
						abilityAttrs.ApplyExitEffects(ownerEntity, eventBroadcaster);
					}
				});
			abilityAttrs.TerminateCurrentStateEffects();
		}
	} // class AbilitySimHelpers
} // namespace Carbon.Simulation
