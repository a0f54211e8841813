using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics;
using Carbon.Core.Numerics.Q64;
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

		private static RequirementValidator<Sim> sRequirementValidator;
		private static Collection<InventoryCostData> sInventoryCostDataScratchpad;
		private static Collection<InventoryInvoice<Sim>> sInventoryInvoiceScratchpad;
		private static Collection<TechAttributes> sTechScratchpad;
		private static bool sInitialized;
		/// <summary>
		/// The simulations of the process that use these helpers: the first to initialize makes
		/// the scratchpads, the last to shut down ends them.
		/// </summary>
		private static int sUsers;


		/// <summary>
		/// Initialize this helpers class.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void Initialize(RequirementValidator<Sim> requirementValidator)
		{
			// Every static scratchpad below is shared by all callers, so these helpers are not
			// reentrant and must be initialised before first use.
			if(sUsers++ > 0)
			{
				return;
			}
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
			if(--sUsers > 0)
			{
				return;
			}
			sRequirementValidator = null;
			sInventoryCostDataScratchpad = null;
			sInventoryInvoiceScratchpad = null;
			sTechScratchpad = null;
			sInitialized = false;
		}

		/// <summary>
		/// Validate an ability.
		/// The filter names the checks to make; the activation cost check borrows the ability's
		/// invoices into its most recent cast input, and the upkeep cost check borrows the upkeep
		/// due.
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
			if(!ValidateAbilityRequirements(casterEntity, issuingCommander, targets, ability.Attributes, manualInput, requirementsFilter))
			{
				return false;
			}
			if(!ValidateAbilityTargetingRequirements(casterEntity, issuingCommander, targets, ability, requirementsFilter, manualInput))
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
			if(!ValidateAbilityRequirements(casterEntity, issuingCommander, targets, ability.Attributes, manualInput, requirementsFilter))
			{
				return false;
			}
			if(!ValidateAbilityTargetingRequirements(casterEntity, issuingCommander, targets, ability, requirementsFilter, manualInput))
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
		/// A toggle's ability cannot activate while the ability it toggles to is active.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool ValidateToggleActivation(Ability ability, AbilityRequirementsFilter requirementsFilter)
		{
			if(!requirementsFilter.HasFlag(AbilityRequirementsFilter.ToggleActivation))
			{
				return true;
			}
			if(ability.ToggleToAbility != null)
			{
				if(ability.ToggleToAbility.CurrentState.GetStateFlag() == AbilityStateFlags.Activated)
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
			if(!requirementsFilter.HasFlag(AbilityRequirementsFilter.Locked))
			{
				return true;
			}
			if(ability.CurrentState.GetStateFlag() == AbilityStateFlags.Locked)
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
            if(!requirementsFilter.HasFlag(AbilityRequirementsFilter.Cooldown))
            {
                return true;
            }
            // An ability cooling down is not available.
            if(ability.OnCooldown)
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
			if(requirementsFilter.HasFlag(AbilityRequirementsFilter.Targeting))
			{
				if(!TargetingRequirementsMet(casterEntity, issuingCommander, targets, abilityAttrs, manualInput))
				{
					return false;
				}
			}
			if(!requirementsFilter.HasFlag(AbilityRequirementsFilter.ActivationRequirement))
			{
				return true;
			}
            if(!AbilityHelpers.ValidateAbilityActivationRequirements(sRequirementValidator, casterEntity, issuingCommander, targets.GetOrDefault(0), abilityAttrs))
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
			if(!requirementsFilter.HasFlag(AbilityRequirementsFilter.UpkeepRequirement))
			{
				return true;
			}
            if(!AbilityHelpers.ValidateAbilityRequirementForCaster(sRequirementValidator, casterEntity, issuingCommander, targets.GetOrDefault(0), abilityAttrs.UpkeepRequirement))
            {
                return false;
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
		/// The caster pays its own costs from its store and its commander's costs from the
		/// commander's store; the invoices are borrowed into the ability's most recent cast input
		/// (nothing is paid yet).
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool ValidateAbilityActivationCosts(Entity<Sim> casterEntity, Entity<Sim> issuingCommander, GameAttributes gameAttributes, Ability ability, AbilityRequirementsFilter requirementsFilter)
		{
			if(!requirementsFilter.HasFlag(AbilityRequirementsFilter.ActivationCost))
			{
				return true;
			}
			// Old invoices are cleared first so that the result reflects only this check. A failed
			// purchase leaves no invoice, and the order is refused.
			InventoryInvoice<Sim>.Release(ability.MostRecentCastInput.ActivationInvoices);
			var costGroupOwner = casterEntity;
			sInventoryCostDataScratchpad.Clear();
			AbilityHelpers.AccumulateInventoryCostsForAbility(casterEntity, ability.Attributes, sInventoryCostDataScratchpad);

			var purchaseStatus =
				gameAttributes.BorrowInvoices(
					costGroupOwner,
					sInventoryCostDataScratchpad,
					ability.MostRecentCastInput.ActivationInvoices);
			if(purchaseStatus != ProductionEnqueueResult.Success)
			{
				return false;
			}

			// Here the purchase is only initiated; finishing it happens elsewhere.
			// (The cast state pays the invoices once the cast time is over.)
			return true;
		}

		/// <summary>
		/// Validate whether or not an ability's upkeep costs are met.
		/// Each upkeep whose payments are due is borrowed for the payments due, to be paid by
		/// PayAbilityUpkeepCosts.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool ValidateAbilityUpkeepCosts(Entity<Sim> casterEntity, Entity<Sim> issuingCommander, GameAttributes gameAttributes, Ability ability, AbilityRequirementsFilter requirementsFilter, Dictionary<UpkeepCost,UpkeepCostTimer> upkeepCostTimers)
		{
			if(!requirementsFilter.HasFlag(AbilityRequirementsFilter.UpkeepCost))
			{
				return true;
			}
			// A null timer dictionary means the ability has no upkeep, which counts as met.
			if(upkeepCostTimers == null)
			{
				return true;
			}
			// Upkeep borrowed by an earlier check and not paid is let go.
			InventoryInvoice<Sim>.Release(sInventoryInvoiceScratchpad);
            foreach(var costTimer in upkeepCostTimers)
            {
                var upkeepCost = costTimer.Key;
                var costTimerValue = costTimer.Value;
                // The timers are moved forward by the ability's activated state; a cost is
                // checked once a payment interval has passed since its last payment.
                if(costTimerValue.PaymentsToBeMadeThisTick <= 0)
                {
                    continue;
                }
				var costGroupOwner = casterEntity;
				sInventoryCostDataScratchpad.Clear();
				var costData = new InventoryCostData(upkeepCost.Cost);
				costData.Amount *= costTimerValue.PaymentsToBeMadeThisTick;
				sInventoryCostDataScratchpad.Add(costData);

                var purchaseStatus =
					gameAttributes.BorrowInvoices(
						costGroupOwner,
						sInventoryCostDataScratchpad,
						sInventoryInvoiceScratchpad);
				// An unmet upkeep purchase is skipped rather than failing validation, so
				// this method returns true once the null check and filter are passed.
				// The upkeep stays due and unpaid.
				if(purchaseStatus != ProductionEnqueueResult.Success)
				{
					continue;
				}
            }
			return true;
		}
		
		/// <summary>
		/// Validate ability costs, using a polished copy of the invoices.
		/// Each invoice's payer must still hold what it asks.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool ValidateAbilityCostsWithInvoices(GameAttributes gameAttributes, AbilityRequirementsFilter requirementsFilter, Collection<InventoryInvoice<Sim>> abilityInvoices)
		{
			if(!requirementsFilter.HasFlag(AbilityRequirementsFilter.ActivationCost))
			{
				return true;
			}
			while(abilityInvoices.Count != 0)
			{
				var abilityActivationInvoice = abilityInvoices.TakeFromFront();
				var purchaseStatus =
					gameAttributes.BorrowInvoices(
						abilityActivationInvoice.Recipient,
						abilityActivationInvoice.Costs,
						sInventoryInvoiceScratchpad);
				// The check borrows nothing it keeps.
				InventoryInvoice<Sim>.Release(sInventoryInvoiceScratchpad);
				if(purchaseStatus != ProductionEnqueueResult.Success)
				{
					return false;
				}
			}
			return true;
		}
		
		/// <summary>
		/// Pay ability upkeep costs.
		/// The upkeep borrowed by the last check is paid from its payers' stores, and each paid
		/// upkeep is no longer due.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void PayAbilityUpkeepCosts(Entity<Sim> casterEntity, Entity<Sim> issuingCommander, GameAttributes gameAttributes, Ability ability, Dictionary<UpkeepCost,UpkeepCostTimer> upkeepCostTimers)
		{
            // The paid copies are added after the borrowed invoices and go with them.
            for(int i = 0, iend = sInventoryInvoiceScratchpad.Count; i < iend; ++i)
            {
                var upkeepInvoice = sInventoryInvoiceScratchpad[i];
                if(gameAttributes.EnqueueProductionInvoices(upkeepInvoice.Recipient, upkeepInvoice.Costs, sInventoryInvoiceScratchpad) != ProductionEnqueueResult.Success)
                {
                    continue;
                }
                foreach(var paidCost in upkeepInvoice.Costs)
                {
                    // Each upkeep cost is its own inventory's, so the paid cost names its upkeep.
                    var upkeepCost = ability.Attributes.UpkeepCosts[paidCost.Inventory];
                    var costTimerValue = upkeepCostTimers[upkeepCost];
                    upkeepCostTimers[upkeepCost] = new UpkeepCostTimer(costTimerValue.TimeSinceLastPayment, 0);
                }
            }
			InventoryInvoice<Sim>.Release(sInventoryInvoiceScratchpad);
		}

		/// <summary>
		/// Validate whether or not an ability's targeting requirements are met.
		/// The ability's required tech is completed for the issuing commander, an automatic
		/// cast's first target is in range, and the targets pass the ability's target filters.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool ValidateAbilityTargetingRequirements(Entity<Sim> casterEntity, Entity<Sim> issuingCommander, Collection<Target<Sim>> targets, Ability ability, AbilityRequirementsFilter requirementsFilter, bool manualInput)
		{
			// The tech scratchpad is shared with IsTechCompletedForAbility, so it is cleared
			// before every use.
			sTechScratchpad.Clear();

			if(requirementsFilter.HasFlag(AbilityRequirementsFilter.ActivationRequirement))
			{
				var techComplete = true;
				ability.Attributes.GetAbilityRelevantTech(sTechScratchpad);
				// Tech is checked against the issuing commander's tree here, while
				// IsTechCompletedForAbility reads the tech tree of the ability owner.
				for(int i = 0, iend = sTechScratchpad.Count; i < iend; i++)
				{
					if(TechTreeHelpers.GetCompletedTechCount(issuingCommander, sTechScratchpad[i]) == 0)
					{
						techComplete = false;
						break;
					}
				}
				if(!techComplete)
				{
					return false;
				}
			}
			
			if(requirementsFilter.HasFlag(AbilityRequirementsFilter.Targeting))
            {
                // Range is checked only for automatic input, and only for a target it was given:
                // targets found automatically are looked for when the ability casts.
                if(!manualInput && targets.Count > 0)
                {
                    if(!RangeRequirementsMet(casterEntity, targets.GetOrDefault(0), ability.Attributes))
                    {
                        return false;
                    }
                }
            }
			if(requirementsFilter.HasFlag(AbilityRequirementsFilter.Targeting))
            {
                if(!WhiteListCheck(ability.Attributes.TargetFilters, casterEntity, issuingCommander, targets))
                {
                    return false;
                }
            }
            return true;
		}

		/// <summary>
		/// Whether each target passes the ability's target filters (its type, and for an entity
		/// its alliance with the commander and its targetability); an ability without filters
		/// takes any target.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool WhiteListCheck(TargetFilterAttributes targetFilters, Entity<Sim> casterEntity, Entity<Sim> issuingCommander, Collection<Target<Sim>> targets)
		{
			if(targetFilters == null)
			{
				return true;
			}
			for(int i = 0, iend = targets.Count; i < iend; ++i)
			{
				var target = targets[i];
				if(!TargetHelper<Sim>.DoesTargetPassTargetTypeFilter(targetFilters, target))
				{
					return false;
				}
				if(target.UseTargetEntity
					&& (!TargetHelper<Sim>.DoesEntityPassAllianceFilter(targetFilters, target.TargetEntity, issuingCommander)
						|| !TargetHelper<Sim>.DoesEntityPassTargetabilityFilter(targetFilters, casterEntity, target.TargetEntity)))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Check whether a given set of targets meet an ability's targeting requirements.
		/// The ability gets as many targets as its target input asks for, and an entity target is
		/// alive.
		/// If an ability would cause its caster to move to be within range of an entity, it must "retry" in subsequent checks.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool TargetingRequirementsMet(Entity<Sim> casterEntity, Entity<Sim> issuingCommander, Collection<Target<Sim>> targets, AbilityAttributes abilityAttributes, bool manualInput)
		{
			// Targets found automatically are looked for when the ability casts, so an automatic
			// cast may start without any.
			if(!manualInput && abilityAttributes.TargetInputSource != AbilityTargetInputSource.Manual)
			{
				return true;
			}
			if(targets.Count < abilityAttributes.TargetInputCount)
			{
				return false;
			}
			var success = true;
			for(int i = 0, iend = abilityAttributes.TargetInputCount; i < iend; ++i)
			{
				var target = targets[i];
				success &= target.TargetIsValid && (!target.UseTargetEntity || target.TargetEntity.IsAlive);
			}
			return success;
		}

		/// <summary>
		/// Check whether an entity is within a given range of a target, measured between their
		/// positions on the ground. A minimum range of zero is not checked. An entity (or entity
		/// target) that has no position is in no range.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool InMinMaxRange2D(Entity<Sim> fromEntity, Target<Sim> toTarget, Real minimumRange, Real maximumRange)
		{
			if (!TryGetPosition2D(fromEntity, out Vector2 fromPosition))
			{
				return false;
			}

			return InMinMaxRange2D(new Circle(fromPosition, Real.Zero), toTarget, minimumRange, maximumRange);
		}
		
		/// <summary>
		/// Check whether a circle is within a given range of a target.
		/// Distance is computed from the position of the source circle to the target entity or position.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool InMinMaxRange2D(Circle fromCircle, Target<Sim> toTarget, Real minimumRange, Real maximumRange)
		{
			if (!TryGetPosition2D(toTarget, out Vector2 targetPosition))
			{
				return false;
			}

			var distanceSqrToTarget = Vector2.SqrDistance(fromCircle.Position, targetPosition);
			var minDistanceSqrToTarget = minimumRange > Real.Zero ? minimumRange.Squared() : Real.Zero;
			var maximumRangeSqr = maximumRange.Squared();
			var result2 = distanceSqrToTarget <= maximumRangeSqr && distanceSqrToTarget >= minDistanceSqrToTarget;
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
			var distanceSqrToTarget = Vector2.SqrDistance(fromCircle.Position, toCircle.Position);
			var maximumRangeSqr = maximumRange.Squared();
			var result = distanceSqrToTarget <= maximumRangeSqr;
			return result;
		}

		/// <summary>
		/// Check whether an entity is within minimum and maximum range of a target.
		/// An ability that does not use its range limits is in range of anything.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool RangeRequirementsMet(Entity<Sim> casterEntity, Target<Sim> target, AbilityAttributes abilityAttributes)
		{
			if(!abilityAttributes.UseRangeLimits)
			{
				return true;
			}

			var minimumRange = abilityAttributes.MinimumRange;
			var maximumRange = abilityAttributes.MaximumRange;

			return InMinMaxRange2D(casterEntity, target, minimumRange, maximumRange);
		}

		/// <summary>
		/// An entity's position on the ground, read from its PositionComponent; false for an
		/// entity without one.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool TryGetPosition2D(Entity<Sim> entity, out Vector2 position)
		{
			if (!entity.IsAlive || !entity.TryGetComponent(out PositionComponent positionComponent))
			{
				position = Vector2.Zero;
				return false;
			}

			position = positionComponent.Position2;
			return true;
		}

		/// <summary>
		/// A target's position on the ground: a position target's own (with its offset), an
		/// entity target's entity's position.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool TryGetPosition2D(Target<Sim> target, out Vector2 position)
		{
			if (!target.TargetIsValid)
			{
				position = Vector2.Zero;
				return false;
			}

			if (!target.UseTargetEntity)
			{
				position = target.TargetPosition.XZ;
				return true;
			}

			return TryGetPosition2D(target.TargetEntity, out position);
		}

		/// <summary>
		/// Get the ability matching an ability object's attributes, if any.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Ability GetAbilityMatchingAttributes(this Entity<Sim> casterEntity, AbilityAttributes abilityAttributes)
		{
			var abilityCollectionComponent = casterEntity.GetComponent<AbilityCollectionComponent>(out var hasAbilityCollection);
			return hasAbilityCollection ? abilityCollectionComponent.Abilities.Find(abilityAttributes) : null;
		}
		
		/// <summary>
		/// Check whether or not an ability owner has completed researching the
		/// tech associated with an ability.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool IsTechCompletedForAbility(Entity<Sim> abilityOwner, AbilityAttributes abilityAttributes)
		{
			sTechScratchpad.Clear();
			abilityAttributes.GetAbilityRelevantTech(sTechScratchpad);
			// With no relevant tech, the ability counts as researched.
			if(sTechScratchpad.Count == 0)
			{
				return true;
			}
			// Otherwise the owner's ability keeps whether its required tech is complete.
			var ability = GetAbilityMatchingAttributes(abilityOwner, abilityAttributes);
			return ability != null && ability.TechRequirementsMet;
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
                    // A toggle is had through the ability it starts from.
                    var abilityAttributes = ability as AbilityAttributes ?? (ability as ToggleAbilityAttributes)?.InitialAbility;
                    doesHaveAbility = abilityAttributes != null && abilityCollectionComponent.Abilities.Find(abilityAttributes) != null;
                }
            }
            return doesHaveAbility;
        }

		/// <summary>
		/// Force entity to face another target.
		/// A caster that can turn (one with an orientation) turns at once to face the target's
		/// position, and the presentation is told.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void TryMakeCasterFaceTarget(Entity<Sim> casterEntity, Target<Sim> targetToFace, IEventBroadcaster eventBroadcaster)
		{
			var casterView = casterEntity.GetComponent<OrientationComponent>();
			if (casterView != null
				&& TryGetPosition2D(casterEntity, out Vector2 casterPosition)
				&& TryGetPosition2D(targetToFace, out Vector2 targetPosition)
				&& targetPosition != casterPosition)
			{
				casterView.Orientation2 = Orientation2.FromDirection(targetPosition - casterPosition);
				var orientationChangedEvent = OrientationChangedEvent.GetEvent(casterEntity, casterView.Orientation2);
				eventBroadcaster.BroadcastEvent(orientationChangedEvent);
			}
		}
	} // class AbilitySimHelpers
} // namespace Carbon.Simulation
