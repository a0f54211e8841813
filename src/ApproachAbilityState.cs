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
                        // order gives once its caster is in range. Every other path returns a state.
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
        /// Returns true with an exit state only when the approach's goal is missing while the
        /// caster is still out of range. A present goal means keep approaching, with exitState
        /// null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool ValidateInterruption(
            Entity<Sim> entity, 
            AbilityStatePayload payload, 
            out AbilityStateBase exitState)
        {
            var getInRangeGoal = GetCasterGetInRangeGoal(entity, payload);

            // The approach state is designed around having a GetInRangeGoal. It is acquired as the
            // approachState's only means of progressing toward being able to cast an ability. If
            // one isn't present it means something bad has happened on a previous tick.
            // Ex - another order might have killed/canceled the InRangeGoal, or its path ended short of the range.
            if (getInRangeGoal == null)
            {
                exitState = GetPostApproachState(entity, payload);
                return true;
            }
            
            AssertGetInRangeGoalTargetMatches(entity, payload, getInRangeGoal);

            exitState = null;
            return false;
        }

        // We can only ever safely call this when we know an order is in progress and the
        // active get in range goal has not specifically been canceled.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AbilityStateBase GetPostApproachState(Entity<Sim> entity, AbilityStatePayload payload)
        {
            // A missing goal is logged and answered with Uninitialized, so callers always get a
            // state back, never null.
            var getInRangeGoal = GetCasterGetInRangeGoal(entity, payload);
            if (getInRangeGoal == null)
            {
                // If we were here, and we don't have an InRangeGoal to act on then
                // something is wrong. This means our primary mechanism for acquiring a path to the ability
                // target is not happening and we should exit. The ability starts again from its initial
                // state; its order, if it still waits, asks its caster to get in range again.
                Logger.LogWithStackTrace("ApproachAbilityState was able to complete without " +
                                         "an active GetInRangeGoal on a non-forced ability. This would prevent the " +
                                         "ability from firing.");
 
                return ReserveUninitializedState(payload);
            }
            
            // If there is no target, we have no post approachState to look forward to.
            var target = getInRangeGoal.Target;
            if (target.TargetIsValid is false)
            {
                return IdleAbilityState.Instance;
            }

            // If the target is still one the ability may be cast on, the approach goes on.
            if (AbilitySimHelpers.TargetingRequirementsMet(entity, payload.Ability.MostRecentCastInput.IssuingCommander, payload.Ability.MostRecentCastInput.Targets, payload.Ability.Attributes, true))
            {
                return Instance;
            }
            
            // We don't have a valid target for approach.
            return IdleAbilityState.Instance;
        }

        /// <summary>
        /// A pooled uninitialized state, with no autocast to set up: the ability re-enters its
        /// initial state (idle, or autocast while that is active).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static AbilityStateBase ReserveUninitializedState(AbilityStatePayload payload)
        {
            var uninitializedState = AbilityUtility.ReserveState<UninitializedAbilityState>(payload.AbilityStatePools);
            uninitializedState.Setup(false);
            return uninitializedState;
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
            // ability target. If they do not match, then something external is changing the GetInRangeGoal, or else
            // the ability's order changed its targets at the wrong time.
            Assert.That(getInRangeGoal.Target == GetAbilityTarget(payload));
        }
    }
}
