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
		private static Collection<TechAttributes> sTechScratchpad;
		private static bool sInitialized;


		/// <summary>
		/// Initialize this helpers class.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void Initialize(RequirementValidator<Sim> requirementValidator)
		{
			// Every static scratchpad below is shared by all callers, so these helpers are not
			// reentrant and must be initialised before first use.
			sRequirementValidator = requirementValidator;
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
			sTechScratchpad = null;
			sInitialized = false;
		}

		/// <summary>
		/// Validate an ability. The filter names the checks to make.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool ValidateAbility(GameAttributes gameAttributes, Entity<Sim> issuingCommander, Entity<Sim> casterEntity, Collection<Target<Sim>> targets, Ability ability, AbilityRequirementsFilter requirementsFilter, bool manualInput, Dictionary<UpkeepCost,UpkeepCostTimer> upkeepCostTimers=null)
		{
			// The checks run from cheapest to costliest.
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
			return true;
		}

		/// <summary>
		/// Validate whether or not an ability's toggle activation requirements
		/// are met: a toggle's ability cannot activate while the ability it toggles to is active.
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
		/// Check whether a given set of targets meet an ability's targeting requirements: the
		/// ability gets as many targets as its target input asks for, and an entity target is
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
		/// Check whether an entity is within minimum and maximum range of a target. An ability
		/// that does not use its range limits is in range of anything.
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
			if(abilityAttributes.RequiredTech != null)
			{
				for(int i = 0; i < abilityAttributes.RequiredTech.Length; ++i)
				{
					sTechScratchpad.Add(abilityAttributes.RequiredTech[i]);
				}
			}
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
	} // class AbilitySimHelpers
} // namespace Carbon.Simulation
