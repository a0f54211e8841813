namespace Carbon.Simulation
{
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using Carbon.Core;
    using Carbon.Core.Entities;
    using Carbon.Core.Numerics.Q64;
    using Carbon.Simulation.Data;

    /// <summary>
    /// Stateless singleton state for a caster moving toward its ability target. Each tick it stays
    /// in itself until approach is done or the goal it relies on is gone.
    /// </summary>
    public sealed class ApproachAbilityState : SingletonAbilityStateBase<ApproachAbilityState>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override AbilityStateFlags GetStateFlag() => AbilityStateFlags.Approach;

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override AbilityStateBase OnTickState(Entity<Sim> entity, AbilityStatePayload payload, Real deltaTime)
        {
            //Comm: Approach states should never exit without entering a GetInRangeGoal, however, in some cases
            //Comm: such as a target which exists within the collider range, an approach ability is forced to cell
            //Comm: which the target occupies. This means that on tick two, all of our approach criteria are met
            //Comm: meaning the ability will try to exit without doing anything. If the caster does not have an
            //Comm: inRangeGoal exit state, all is well - the caster can exit early as everything is met. If there
            //Comm: is an exit state that leads to an inRangeGoal or similar, then we should allow the move through the
            //Comm: state transition anyways to ensure expected ability behavior, such as face requests getting fired.
            if (IsApproachCriteriaMet(entity, payload))
            {
                // With the criteria met but no active goal, the ability may finish early only when
                // its exit state would hold position or reinitialize. Any other exit state keeps
                // the approach running, so that state transition still happens.
                if (!CasterHasGetInRangeGoal(entity, payload))
                {
                    AbilityStateBase abilityExitState =
                        CooldownAbilityState.GetPostCooldownState(payload.Ability.AutocastActive);

                    // If the exit state is not a hold position state we don't want to exit early and instead
                    // allow the caster to move on to the get in range goal. This allows us to accurately go through
                    // the state transition so that we can fire requests like face target and so forth, which would
                    // otherwise not fire if we had skipped the ability.
                    if (abilityExitState is IdleAbilityState or UninitializedAbilityState)
                    {
                        // The early exit goes straight to waiting for the cast input, which the
                        // order gives once its caster is in range.
                        return abilityExitState;
                    }
                }
            }

            // As long as we're in this state, check if we've been interrupted.
            if (ValidateInterruption(entity, payload, out var exitState))
            {
                return exitState;
            }

            // Returning this keeps the caster in approach for another tick.
            return this;
        }

        /// <summary>
        /// The ability is to approach when an order for it waits for its caster to get in range:
        /// the order's targets are the ability's most recent cast input, not yet valid, and the
        /// caster has (or is about to start) a get-in-range goal toward its first target.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsApproachRequested(Entity<Sim> entity, AbilityStatePayload payload)
        {
            var abilityCastInput = payload.Ability.MostRecentCastInput;
            if (abilityCastInput.IsValid || abilityCastInput.Targets.Count == 0)
            {
                return false;
            }

            var abilityOrder = AbilityOrderHelper.GetAbilityOrder(entity, abilityCastInput.AbilityOrderID, true, false);
            return abilityOrder != null
                && abilityOrder.Ability == payload.Ability.Attributes
                && GetCasterGetInRangeGoal(entity, payload) != null;
        }

        /// <summary>
        /// The approach is done once the caster is within the ability's range of its target.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsApproachCriteriaMet(Entity<Sim> entity, AbilityStatePayload payload)
        {
            return AbilitySimHelpers.RangeRequirementsMet(entity, GetAbilityTarget(payload), payload.Ability.Attributes);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool CasterHasGetInRangeGoal(
            Entity<Sim> entity,
            AbilityStatePayload payload)
        {
            var getInRangeGoal = GetCasterGetInRangeGoal(entity, payload);
            if (getInRangeGoal != null)
            {
                // Debug-only check, compiled out in builds without DEBUG.
                AssertGetInRangeGoalTargetMatches(entity, payload, getInRangeGoal);
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Returns true with an exit state only when the approach's goal is missing. A present
        /// goal means keep approaching, with exitState null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool ValidateInterruption(
            Entity<Sim> entity, 
            AbilityStatePayload payload, 
            out AbilityStateBase exitState)
        {
            var getInRangeGoal = GetCasterGetInRangeGoal(entity, payload);

            // The approach state is designed around having a GetInRangeGoal. It is acquired as the
            // approachState's only means of progressing toward being able to cast an ability. Once
            // it is gone (reached, or dropped by another order) the approach is over.
            if (getInRangeGoal == null)
            {
                exitState = GetPostApproachState(entity, payload);
                return true;
            }
            
            AssertGetInRangeGoalTargetMatches(entity, payload, getInRangeGoal);

            exitState = null;
            return false;
        }

        // We can only ever safely call this when we know an order is in progress and its get in range goal
        // has come to an end.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AbilityStateBase GetPostApproachState(Entity<Sim> entity, AbilityStatePayload payload)
        {
            // A missing goal is answered with Uninitialized, so callers always get a state back,
            // never null.
            var getInRangeGoal = GetCasterGetInRangeGoal(entity, payload);
            if (getInRangeGoal == null)
            {
                // The goal that brought the caster to its target is over: the ability starts again
                // from its initial state, where the cast input its order gives once the caster is
                // in range begins the cast.
                var uninitializedState = AbilityUtility.ReserveState<UninitializedAbilityState>(payload.AbilityStatePools);
                uninitializedState.Setup(false);
                return uninitializedState;
            }
            
            // If there is no target, we have no post approachState to look forward to.
            var target = getInRangeGoal.Target;
            if (target.TargetIsValid is false)
            {
                return IdleAbilityState.Instance;
            }

            // Still getting in range of a valid target: the approach goes on.
            return Instance;
        }

        /// <summary>
        /// The target the ability approaches: the first target of its most recent cast input.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Target<Sim> GetAbilityTarget(AbilityStatePayload payload)
        {
            return payload.Ability.MostRecentCastInput.Targets.GetOrDefault(0);
        }

        /// <summary>
        /// The caster's get-in-range goal toward the ability's target, running or waiting to
        /// start; null when there is none.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static GetInRangeGoal GetCasterGetInRangeGoal(Entity<Sim> entity, AbilityStatePayload payload)
        {
            var goals = entity.GetComponent<GoalsComponent>();
            if (goals == null)
            {
                return null;
            }

            var target = GetAbilityTarget(payload);
            foreach (var goal in goals.ActiveGoalStack)
            {
                if (goal is GetInRangeGoal getInRangeGoal && getInRangeGoal.Target == target)
                {
                    return getInRangeGoal;
                }
            }
            foreach (var goal in goals.PendingGoalQueue)
            {
                if (goal is GetInRangeGoal getInRangeGoal && getInRangeGoal.Target == target)
                {
                    return getInRangeGoal;
                }
            }
            return null;
        }

        /// <summary>
        /// Conditional("DEBUG") removes every call, including evaluation of its arguments, from
        /// non-DEBUG builds.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("DEBUG")]
        private static void AssertGetInRangeGoalTargetMatches(
            Entity<Sim> entity,
            AbilityStatePayload payload, 
            GetInRangeGoal getInRangeGoal)
        {
            // The GetInRangeGoal's target must match the ability caster's target, which is exposed as the payload's
            // ability target. If they do not match, then something external is changing the GetInRangeGoal.
            Assert.That(getInRangeGoal.Target == GetAbilityTarget(payload));
        }
    }
}
