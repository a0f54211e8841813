/*
 * Runs a harvest cycle in which the principal swings at a tree entity, driven by the tree's
 * AggregationData and a per-state timer. Each OnExecute holds the principal in place and works
 * through TreeHitState. While the state is not Damaged, the tree's aggregation is started; once a
 * hit lands or no time is needed, the hit and swing events are published and the state moves to
 * Damaged. While Damaged, aggregation is reclaimed when needed; when the timer fires, the harvest
 * and reset animations are published and the state returns to Available. SetupTimer schedules the
 * timer at the swing's contact time or at the full aggregation time. Thread termination disposes
 * the token sources, stops aggregation on the tree and cancels forwarded animations.
 */
#region Using Directives

using System;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Pipeline;
using Carbon.Simulation.Constants;
using Carbon.Simulation.Data;
using Carbon.Core.Numerics.Q64;

#endregion

namespace Carbon.Simulation
{
    /// <summary>
    /// Action that aggregates from a TreeTarget starting with bark.
    /// </summary>
    /// <seealso cref="EntityAccessoryActionBase{State, TActionProvider}" />
    public sealed partial class HarvestAction : EntityAccessoryActionBase<HarvestAction.State, HarvestActionProvider>
    {
        public sealed partial class State : ActionStateContainer
        {
            /// <summary>
            /// This is true only between OnNewState and OnReleaseStateContainer of a pooled state.
            /// </summary>
            public bool IsInitialized
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return m_initialized;
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override int GetChecksum()
            {
                var hash = base.GetChecksum();
                unchecked
                {
                    // The timer, swing, hit state and initialized flag all enter the hash, so two
                    // states that differ only in the flag hash differently.
                    hash = (hash * 23) + AggregationTime.GetHashCode();
                    hash = (hash * 23) + AggregationTimer.GetHashCode();
                    hash = (hash * 23) + SwingType.GetHashCode();
                    hash = (hash * 23) + TreeHitState.GetHashCode();
                    hash = (hash * 23) + m_initialized.GetHashCode();
                }

                return hash;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public State()
            {
            }
        }

        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected sealed override void OnNewState(State state)
        {
            // Each acquired state gets a fresh timer and fresh token sources. The speech source is
            // created with SpeechController.SpeechPollTime.
            state.AggregationTimer = Timer.Create();
            state.SpeechTokenSource = new TokenSource(SpeechController.SpeechPollTime);
            state.TimerTokenSource = new TokenSource();
            state.AggregationTime = Real.Zero;
            state.m_initialized = true;
        }

        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected sealed override void OnReleaseStateContainer(State state)
        {
            // Release resets every field OnNewState set, including the flag that IsInitialized
            // reports.
            state.AggregationTimer = default;
            state.SpeechTokenSource = null;
            state.TimerTokenSource = null;
            state.AggregationTime = default;
            state.m_initialized = false;
        }

        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ActionResult OnExecute(State state, Entity<Sim> principal, Entity<Sim> accessory, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            var principalEntity = principal;
            var treeTargetEntity = accessory;

            // A null accessory throws ArgumentException instead of returning a failure result.
            if (treeTargetEntity == null)
            {
                throw new ArgumentException("Cannot Aggregate from null sources.");
            }

            var physicsData = principalEntity.Data.Get<PhysicsData>();
            // The principal is made immovable on every run.
            physicsData.SetImmovable(true);

            // Add To Tree Aggregation Tally.
            var transformComputationData = principalEntity.Data.Get<TransformComputationData>();
            var treeTargetEntityData = treeTargetEntity.Data;
            var aggregationData = treeTargetEntityData.Get<AggregationData>();
            var hitTreeMessage = new TreeTargetHitMessage(principalEntity);

            // This is the first phase. It is entered on the first run and again after a completed
            // cycle sets the state to Available.
            if (state.TreeHitState != TreeHitStatus.Damaged)
            {
                var treeTargetDamage = transformComputationData.Damage;

                // StartAggregation fills SwingType and AggregationTime in the state and may update
                // hitTreeMessage, which the check below reads. A false return fails the action.
                if (!aggregationData.StartAggregation(treeTargetDamage, ActionProvider.SwingSpeedMessage, ref hitTreeMessage, out state.SwingType, out state.AggregationTime))
                {
                    return ActionResult.GenericFailureResult;
                }

                // A zero time needs no timer, and the check below then moves straight to Damaged.
                if (state.AggregationTime > Real.Zero)
                {
                    var animationController = principalEntity.Data.Get<AnimationData>().AnimationController;

                    if (!SetupTimer(animationController, state.AggregationTime))
                    {
                        return ActionResult.GenericFailureResult;
                    }
                }

                // The hit-target and AggregateTree events are published only when the message
                // reports a hit or full stop, or when no time is needed. Otherwise the state stays
                // out of Damaged and this phase repeats on the next run.
                if (state.TreeHitState != TreeHitStatus.Damaged &&
                    (hitTreeMessage.IsHitOrFullStop || state.AggregationTime == Real.Zero))
                {
                    dependencies.EventBroadcaster.PublishEvent(new SetHitTargetEvent(treeTargetEntity.ID, principalEntity.ID));
                    dependencies.EventBroadcaster.PublishEvent(new PlaySpecialAnimationEvent(principalEntity, AnimationID.AggregateTree, cachedAggregateType: AggregateType.No, canBeDead: false, newState: new CachedAggregateState(state.SwingType), asynchronousTokenSource: state.ForwardedAnimationTokenSource, shouldOverrideAll: true));

                    state.TreeHitState = TreeHitStatus.Damaged;
                }
            }

            // This is the second phase, and it can run in the same call that just set Damaged.
            if (state.TreeHitState == TreeHitStatus.Damaged)
            {
                // One hit timing is requested when aggregation is reclaimed below.
                const int normalHitTimings = 1;

                // Claim Aggregate Lock if not claimed.
                if (!aggregationData.IsTargetBeingAggregated(principalEntity))
                {
                    // Aggregation is reclaimed with a null source entity, SwingSpeedHit and the
                    // Hit category. This also replaces AggregationTime, which the timer set up
                    // below uses.
                    if (!aggregationData.StartAggregation(Entity<Sim>.Null, normalHitTimings, ActionProvider.SwingSpeedHit, AggregationCategory.Hit, out _, out state.AggregationTime))
                    {
                        return ActionResult.GenericFailureResult;
                    }

                    dependencies.EventBroadcaster.PublishEvent(new SetHitTargetEvent(treeTargetEntity.ID, principalEntity.ID));
                    var specialAnimationID = new SpecialAnimationID(AnimationID.StandardAttack_Base, 1, Speed.StandardSpeed);
                    dependencies.EventBroadcaster.PublishEvent(new PlaySpecialAnimationEvent(principalEntity, specialAnimationID, cachedAggregateType: new CachedAggregateType(AggregateType.AggregateHit), cachedAggregateState: new CachedAggregateState(AggregateState.NotAggregating), newState: new CachedAggregateState(state.SwingType), canBeDead: false, asynchronousTokenSource: state.ForwardedAnimationTokenSource, shouldOverrideAll: true));
                    if (!SetupTimer(principal.Data.Get<AnimationData>().AnimationController, state.AggregationTime))
                    {
                        return ActionResult.GenericFailureResult;
                    }
                }

                // The check is repeated after the claim, so a claim that did not take effect ends
                // the cycle below.
                var isNotAggregatingState = !aggregationData.IsTargetBeingAggregated(principalEntity);

                // Set Aggregation State
                if (state.AggregationTime == Real.Zero || isNotAggregatingState)
                {
                    // Stop Speech
                    state.SpeechTokenSource.Dispose();

                    // Stop Timing to Prepare for Harvest
                    state.TimerTokenSource.Dispose();

                    // Stop Aggregation
                    if (!aggregationData.StopAggregation())
                    {
                        // If stopping fails, the action fails. Success here means the harvest
                        // finished without repeating, even when RepeatUntilComplete is set.
                        return ActionResult.GenericFailureResult;
                    }

                    return ActionResult.SuccessResult;
                }

                // With RepeatUntilComplete off, the checks below act as if the harvest animation,
                // re-registration and reset were always wanted.
                var checkStop = !ActionProvider.RepeatUntilComplete;

                // Aggregation Complete
                if (state.AggregationTimer.IsTimeToRun(Time.CurrentTick))
                {
                    // The timer has fired by this tick, so aggregation is stopped before the next
                    // cycle is set up.
                    if (!aggregationData.StopAggregation())
                    {
                        return ActionResult.GenericFailureResult;
                    }

                    // Stop Timing to Prepare for Harvest
                    state.TimerTokenSource.Dispose();
                    // The disposed source is replaced so that the next SetupTimer schedules
                    // against a live token.
                    state.TimerTokenSource = new TokenSource();

                    // Reprocess until harvest is complete or repeat until complete.
                    if (checkStop || HarvestData.GetIsHarvestAvailable(treeTargetEntity))
                    {
                        var playAnimationEvent = new PlayAnimationEvent(principalEntity, AnimationID.TerrainHarvest, asynchronousTokenSource: state.ForwardedAnimationTokenSource);
                        dependencies.EventBroadcaster.PublishEvent(playAnimationEvent);
                    }

                    var harvestCompleteMessage = new TreeTargetInterruptAggregateMessage(principal);

                    // If our swinging arm is not currently aggregating a tree and there is still harvest available, or we aren't restricted to the current swing, re-register us with the tree.
                    if (checkStop || !aggregationData.IsSourceBeingAggregatedFrom(treeTargetEntity))
                    {
                        // A failed restart here is not an error; only the two events are skipped.
                        if (aggregationData.StartAggregation(transformComputationData.Damage, ActionProvider.SwingSpeedMessage, ref harvestCompleteMessage, out state.SwingType, out _))
                        {
                            dependencies.EventBroadcaster.PublishEvent(new SetHitTargetEvent(treeTargetEntity.ID, principalEntity.ID));
                            dependencies.EventBroadcaster.PublishEvent(new PlaySpecialAnimationEvent(principalEntity, AnimationID.AggregateTree, cachedAggregateType: AggregateType.Reset, canBeDead: false, newState: new CachedAggregateState(state.SwingType), asynchronousTokenSource: state.ForwardedAnimationTokenSource, shouldOverrideAll: true));
                        }
                    }

                    // This is checked after the re-registration above, so when repeating, a
                    // successful restart by the principal skips the reset.
                    if (checkStop || !aggregationData.IsTargetBeingAggregated(principal))
                    {
                        var hitReset = new PlaySpecialAnimationEvent(principalEntity, AnimationID.Ground_FlinchHurt, postAnimationLinger: Real.Zero, keepHeadCollision: true, asynchronousTokenSource: state.ForwardedAnimationTokenSource, shouldOverrideAll: true);
                        dependencies.EventBroadcaster.PublishEvent(hitReset);

                        // Stop Aggregation After Harvest Data is Requested if the ability would never be used again.  Main use: prevent leenie animation starting during time of no aggregation.
                        if (!checkStop && ActionProvider.StopAggregationAfterComplete)
                        {
                            // This stop applies only when repeating and only when the provider
                            // asks for it. Its result is not checked.
                            aggregationData.StopAggregation();
                        }

                        // Available sends the next run back into the first phase.
                        state.TreeHitState = TreeHitStatus.Available;
                    }
                }
            }

            // RepeatingInstanceResult keeps the action running when RepeatUntilComplete is set;
            // otherwise a single run ends with success.
            return !ActionProvider.RepeatUntilComplete ? ActionResult.SuccessResult : ActionResult.RepeatingInstanceResult;

            // This local function uses the action's provider and the state's timer and token. The
            // timer fires at the swing's contact point when that point lies inside the aggregation
            // time, and at the end of the aggregation time otherwise. For example, with an
            // aggregation time of 1.2, a swing start of 0.4 schedules the timer at 0.4, while a
            // swing start of 1.5, a negative swing start or a negative damage multiplier falls
            // back to 1.2.
            bool SetupTimer(IAnimationController animationController, Real aggregationTime)
            {
                // Because || short-circuits, the contact-time ScheduleTimer runs only after the
                // three range checks pass. If it then fails, the full-time schedule is tried once.
                var damageMultiplier = ActionProvider.DamageMultiplier;

                // Wait until Swing Contact Frame.
                var swingStart = animationController.GetAnimationSwingStartWithSpeedAdjustment(state.TimerTokenSource.Token, true, damageMultiplier);

                // If impact timing indication is available; check if TerrainHit is before or at expected end of aggregation cycle.
                if (damageMultiplier < 0 ||
                    swingStart < Real.Zero ||
                    swingStart >= aggregationTime ||
                    !state.AggregationTimer.ScheduleTimer(swingStart, state.TimerTokenSource.Token))
                {
                    // Fallback to a basic timer.
                    if (!state.AggregationTimer.ScheduleTimer(aggregationTime, state.TimerTokenSource.Token))
                    {
                        // This is false only when even the fallback schedule fails, and both
                        // callers turn that into a generic failure.
                        return false;
                    }
                }

                return true;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnThreadTerminated(State state)
        {
            // Termination runs the same cleanup whatever phase the cycle was in.
            TryStopHarvestCycle(state);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TryStopHarvestCycle(State state)
        {
            // A state with no accessory has nothing to stop, so the method returns before
            // disposing anything.
            var treeTargetEntityRef = state.Accessory.GetValueOrDefault();

            if (treeTargetEntityRef == null)
            {
                return;
            }

            var entity = state.Thread.Entity;
            // Stop Speech
            state.SpeechTokenSource.Dispose();

            // Stop Timing to Prepare for Harvest
            state.TimerTokenSource.Dispose();

            // Stop Aggregating on the tree.
            var entityData = entity.Data;
            // Aggregation is stopped on the tree taken from the state's accessory, not on the
            // principal.
            var aggregationData = treeTargetEntityRef.Data.Get<AggregationData>();
            aggregationData.StopAggregation();

            // Stop applying additive animation.
            entityData.Get<AnimationData>().AnimationController.CancelForwardedAnimationByTokenize(state.ForwardedAnimationTokenSource);
        }
    }
}
