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
        public override AbilityStateFlags GetStateFlag() => AbilityStateFlags.Approaching;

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
                        payload.AbilitySystemComponent.GetAbilityExitState(payload.Ability.Object);

                    // If the exit state is not a hold position state we don't want to exit early and instead
                    // allow the caster to move on to the get in range goal. This allows us to accurately go through
                    // the state transition so that we can fire requests like face target and so forth, which would
                    // otherwise not fire if we had skipped the ability.
                    if (abilityExitState is HoldPositionState or UninitializedAbilityState)
                    {
                        // Null is the early-exit result. Every other path returns a state.
                        return null;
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

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool CasterHasGetInRangeGoal(
            Entity<Sim> entity,
            AbilityStatePayload payload)
        {
            var getInRangeGoal = payload.AbilitySystemComponent.ActiveGetInRangeGoal;
            if (getInRangeGoal != null)
            {
                // Debug-only check, compiled out in builds without DEBUG.
                AssertGetInRangeGoalTargetMatches(entity, payload, getInRangeGoal);
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Returns true with an exit state only when the forced-approach goal is missing. A present
        /// goal means keep approaching, with exitState null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool ValidateInterruption(
            Entity<Sim> entity, 
            AbilityStatePayload payload, 
            out AbilityStateBase exitState)
        {
            var abilitySystemComponent = payload.AbilitySystemComponent;
            // This reads the forced-approach goal, not ActiveGetInRangeGoal, which
            // CasterHasGetInRangeGoal uses.
            var getInRangeGoal = abilitySystemComponent.GetCurrentForceApproachAbilityStateGetInRangeGoal();

            // The approach state is designed around having a GetInRangeGoal. It is acquired as the
            // approachState's only means of progressing toward being able to cast an ability. If
            // one isn't present it means something bad has happened on a previous tick.
            // Ex - a structure might have killed/canceled the InRangeGoal because the target wasn't authoritative.
            if (getInRangeGoal == null)
            {
                // If this was forced by a NIS, we want to exit out of the whole thing while
                // skipping the post-ability state of the NIS to prevent it from getting into a bad state on the client.
                if (abilitySystemComponent.IsAbilityForced() && 
                    abilitySystemComponent.IsGetInRangeGoalCanceledDuringForcedApproach())
                {
                    // Uninitialized instead of the post-approach state, so the post-ability state
                    // is skipped for a forced ability whose goal was cancelled.
                    exitState = UninitializedAbilityState.Instance;
                    return true;
                }
                
                exitState = GetPostApproachState(entity, payload);
                return true;
            }
            
            AssertGetInRangeGoalTargetMatches(entity, payload, getInRangeGoal);

            exitState = null;
            return false;
        }

        // We can only ever safely call this when we are forced or when we know an action is in progress and the
        // active get in range goal has not specifically been canceled.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AbilityStateBase GetPostApproachState(Entity<Sim> entity, AbilityStatePayload payload)
        {
            var ac = payload.AbilitySystemComponent;
            // A missing goal is logged and answered with Uninitialized, so callers always get a
            // state back, never null.
            var getInRangeGoal = ac.GetCurrentForceApproachAbilityStateGetInRangeGoal();
            if (getInRangeGoal == null)
            {
                // If we were here but weren't forced, and we don't have an InRangeGoal to act on then
                // something is wrong. This means our primary mechanism for acquiring a path to the ability
                // target is not happening and we should exit. However, after some testing it appeared
                // to happen somehow in a pathing order scenario and so the approach ability preserved but did
                // not fire.
                Logger.LogWithStackTrace("ApproachAbilityState was able to complete without " +
                                         "an active GetInRangeGoal on a non-forced ability. This would prevent the " +
                                         "ability from firing.");
 
                return UninitializedAbilityState.Instance;
            }
            
            // If there is no target, we have no post approachState to look forward to.
            var target = getInRangeGoal.Target;
            if (target.ValidTargetSpecified is false)
            {
                return HoldPositionState.Instance;
            }

            var abilityEffectSystem = entity.Vault.AbilityEffectSystem;
            Ability effectAbility = null;
            ForceEffect<Sim> forceEffect = default;

            // The effect source is picked in this order: the payload's forces (first entry only),
            // then the active forced ability's checksum, then the next queued ability. Only the
            // last path sets effectAbility.
            if (payload.ForcedApproachForces is not null && payload.ForcedApproachForces.Length > 0)
            {
                forceEffect = payload.ForcedApproachForces[0];
            }
            // If there is no caster we might still have a forced effect
            else if (ac.IsAbilityForced())
            {
                var forcedAbilityChecksum = ac.ActiveForcedAbilityChecksum;
                forceEffect = abilityEffectSystem.GetForceEffect(forcedAbilityChecksum);
            }
            // Sometimes, due to a sidecar/pathfinding shenanigan don't know what we need to do.
            // Instead of forcing here, tell them to continue.
            else if (ac.NextQueuedAbilityPayload.AbilityType is AbilityType.None)
            {
                // With nothing queued, reinitialize rather than guess at an effect.
                return UninitializedAbilityState.Instance;
            }
            else
            {
                var nextQueuedAbilityChecksum = ac.NextQueuedAbilityPayload.AbilityChecksum;
                effectAbility = abilityEffectSystem.GetAbility(nextQueuedAbilityChecksum);
            }

            // If we might have a force effect
            if (AbilityForceTargetingShared.TargetIsValidForForce(entity, target, forceEffect, false))
            {
                // A ForcedAbilityIndex gives a Forced state for that index; without one, it is a
                // Force state for Shared_Apply_Move.
                var abilityType 
                    = forceEffect.ForcedAbilityIndex.HasValue 
                        ? AbilityType.Forced
                        : AbilityType.Force;

                return abilityEffectSystem.GetAbilityLifetimeState(
                    forceEffect.ForcedAbilityIndex ?? AbilityIndex.Shared_Apply_Move, abilityType);
            }
            
            // If this is an effect ability from a pathing order
            // we can't count on normal force validation since the
            // target is invalid for the type of effect.
            if (effectAbility is not null && effectAbility.IsForceEffect)
            {
                // Fallback for force-effect abilities whose target fails TargetIsValidForForce.
                return abilityEffectSystem.GetAbilityLifetimeState(effectAbility.Index, AbilityType.Standard);
            }
            
            // We don't have a valid target for approach.
            return HoldPositionState.Instance;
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
            // a CMD_FORCE_ENTITY_APPROACH_COMPLETE was executed at the wrong time.
            Assert.That(getInRangeGoal.Target == payload.AbilityTarget);

            // If the ability is no longer targeting the same target that the get in range goal targets, we have
            // probably been interrupted by a higher-priority command.
            Assert.That(payload.AbilityTarget == payload.AbilitySystemComponent.CurrentAbilityTarget);
        }
    }
}
