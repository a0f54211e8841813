/*
 * Runs an ability while it is active, as one pooled state instance that can be entered, left and
 * entered again. Enter resets the upkeep timers, channel time and flags, then starts the cast
 * action's thread. Each tick, OnTickState adds due upkeep payments, advances the cast action with
 * the tick's time and counts channel time down. It then tries the exits in a fixed order: cast
 * lifetime ended, held cast let go, forced deactivation. The thread's termination callback sets a
 * trigger that the two willing exits read, and the cast action, its state container and the
 * callback live on the Ability from start to termination. Exit ends any thread still running as a
 * failure.
 */
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Pooling;
using Carbon.Simulation.Delegates;
using Q64 = Carbon.Core.Numerics.Q64.Real;

namespace Carbon.Simulation
{
    /// <summary>
    /// The ability is active: its cast action runs on an action thread of its own, for the caster
    /// or its target as the ability applies, until the thread ends and any channel time has
    /// passed; an ability cast and held stays active until its input ends.
    /// </summary>
    [PooledType]
    public sealed class ActivatedAbilityState : AbilityStateBase, IReleasable
    {
        /// <summary>
        /// The delegate and trigger context are built once per pooled instance and kept across
        /// reuse, so the delegate is the same object every time; Release resets only what one
        /// activation wrote.
        /// </summary>
        [Obsolete("Parameterless constructor required for pooling; not intended for use from code.")]
        public ActivatedAbilityState()
        {
            AbilityActionThreadTerminatedDelegate = OnAbilityActionThreadTerminated;
            mActionTriggerContext = new AbilityActionTriggerContext();
        }

        public void Setup()
        {
            // Only set up things that need to have a certain state when initialized *once*
            // Everything else needs to be set up in Enter(), since we may exit and re-enter this state.
        }

        /// <summary>
        /// Runs when the instance goes back to the pool. Channel time and the flags are not reset
        /// here because Enter sets all of them before the next use.
        /// </summary>
        void IReleasable.Release()
        {
            mCastActionThread = null;
            mCastActionContext = default(ActionContext);
            mActionTriggerContext.SecondaryAccessory = default(Target<Sim>);
            mCastActionResult = ActionResult.Ready;
            mUpkeepCostTimers.Clear();
        }
        
        public override System.Type GetType()
        {
            return typeof(ActivatedAbilityState);
        }

        public override AbilityStateFlags GetStateFlag()
        {
            return AbilityStateFlags.Activated;
        }

        public override void Enter(Entity<Sim> entity, AbilityStatePayload payload)
        {
            Ability ability = payload.Ability;

            // Without upkeep costs the timer dictionary is left as it is, and OnTickState never
            // reads it for such an ability.
            if (ability.Attributes.HasUpkeepCosts)
            {
                CreateOrResetUpkeepCostTimers(mUpkeepCostTimers, ability.Attributes);
            }

            // Channel time starts at the ability's ChannelTime only when UseChannelTimeOverride is
            // set, and at zero otherwise. With the override and a ChannelTime of 2, the state
            // stays active for at least 2 seconds; without it, the state can leave as soon as its
            // other exit conditions hold.
            var minChargeDuration = GetMinChannelDuration(ability);
            mMinChannelTimeRemaining = GetChannelDuration(ability.Attributes, minChargeDuration);

            mAbilityCastLifetimeElapsed = false;
            mCastActionThreadTerminatedTrigger = false;
            // mIsForcedDeactivation and mCastActionResult are reset here and not on Exit, so
            // Exit's debug check still sees how the ability was deactivated.
            mIsForcedDeactivation = false;
            mCastActionResult = ActionResult.Ready;

            // The cast action runs on a thread of its own, started here and ticked while the
            // ability is active.
            StartCastActionThread(entity, payload);
        }

        public override void Exit(Entity<Sim> entity, AbilityStatePayload payload)
        {
            Ability ability = payload.Ability;
            // Reset flags and triggers so that if we ever Enter() this state again, we do it entirely fresh
            mCastActionThreadTerminatedTrigger = false;
            mAbilityCastLifetimeElapsed = false;
            
            // Reads mIsForcedDeactivation as set by ValidateForcedDeactivation during the last
            // tick; in builds without DEBUG the call is removed.
            AssertExitAbilityState(ability, mIsForcedDeactivation);

            // A thread still running when the ability leaves this state is ended here.
            if (mCastActionThread != null)
            {
                // Terminating here also records Failure on the ability, marks an order that has no
                // status yet as AllFailure and posts AbilityCastedEvent, the same as a cast action
                // that ends by itself.
                TerminateCastActionThread(entity, payload, ActionResult.Failure);
            }

            // The input this cast was made with is used up, unless sticky recast keeps the target
            // locked for the next cast.
            if (!ability.Attributes.HasStickyRecast || ability.IgnoreStickyRecast)
            {
                ability.InUseCastInput.Clear();
            }
        }

        /// <summary>
        /// The state keeps its own channel time, so it takes the whole tick and hands nothing back
        /// to the next state.
        /// </summary>
        protected override Q64 AdvanceStateTime(AbilityStatePayload payload, Q64 processorTimeRemaining)
        {
            payload.Ability.ProcessorTimeRemainingForTick = Q64.Zero;
            return processorTimeRemaining;
        }

        /// <summary>
        /// Upkeep payments are added before the forced check pays them, so a payment falling due
        /// this tick is paid this tick. The exits are tried in order and the first one that holds
        /// returns, so a tick that ends the cast willingly never reaches ValidateForcedDeactivation
        /// and pays no upkeep.
        /// </summary>
        protected override AbilityStateBase OnTickState(Entity<Sim> entity, AbilityStatePayload payload, Q64 deltaTime)
        {
            Ability ability = payload.Ability;
            var abilityAttributes = ability.Attributes;
            
            if (abilityAttributes.HasUpkeepCosts)
            {
                UpdateUpkeepCostTimers(ability.Attributes, deltaTime);
            }

            if (mCastActionThread != null)
            {
                ExecuteCastAction(entity, payload, deltaTime);
            }

            // Channel time never goes below zero: 0.5 remaining with a delta of 0.75 leaves 0, not
            // -0.25.
            mMinChannelTimeRemaining = Q64.Max(Q64.Zero, mMinChannelTimeRemaining - deltaTime);

            if (ValidateWillingDeactivationOnCastLifetimeElapsed(payload, out AbilityStateBase exitState))
            {
                return exitState;
            }

            if (ValidateWillingDeactivationForToggleAbility(payload, out exitState))
            {
                return exitState;
            }

            if (ValidateForcedDeactivation(entity, payload, mUpkeepCostTimers, out exitState))
            {
                return exitState;
            }

            return null; // Still active
        }

        #region Saving/Reading

        protected override int OnGetChecksum()
        {
            int hashCode = 11;
            
            // The multiply-and-add runs unchecked so that overflow wraps instead of throwing; each
            // step multiplies by 31 before adding the next value.
            unchecked
            {
                hashCode = (hashCode * kPrimeHashNumberMultiplier) + mAbilityCastLifetimeElapsed.GetHashCode();
                hashCode = (hashCode * kPrimeHashNumberMultiplier) + mCastActionResult.GetHashCode();
                hashCode = (hashCode * kPrimeHashNumberMultiplier) + mCastActionThreadTerminatedTrigger.GetHashCode();
                hashCode = (hashCode * kPrimeHashNumberMultiplier) + mMinChannelTimeRemaining.GetHashCode();
                // The timers' values, not the dictionary's identity, so that peers agree.
                foreach (var timer in mUpkeepCostTimers.Values)
                {
                    // Each timer adds its time hash and its pending payment count in one step, so
                    // the result also depends on the order in which the dictionary enumerates its
                    // timers.
                    hashCode = (hashCode * kPrimeHashNumberMultiplier) + timer.TimeSinceLastPayment.GetHashCode() + timer.PaymentsToBeMadeThisTick;
                }
                hashCode = (hashCode * kPrimeHashNumberMultiplier) + mIsForcedDeactivation.GetHashCode();
            }

            return hashCode;
        }

        #endregion
        
        #region Action Thread Delegate

        /// <summary>
        /// Action threads can terminate for a variety of reasons. This will catch failed action threads during activated ability states and tries to handle
        /// it gracefully. If we failed to execute an ability, we have to fail out of the ability.
        /// </summary>
        /// <param name="thread"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void OnAbilityActionThreadTerminated(ActionThread thread)
        {
            // Both willing exits wait for this trigger; it stays set until the next Enter or Exit
            // clears it.
            mCastActionThreadTerminatedTrigger = true;
        
            // The reference check holds when the callback fires from TerminateCastActionThread,
            // which invokes it before clearing mCastActionThread.
            Assert.True(ReferenceEquals(thread, mCastActionThread), $"Somehow got another thread's termination when attempting {this.ToString()}.");
        }
        
        #endregion
        
        #region Utilities

        /// <summary>
        /// Each upkeep cost's timer counts the time since its last payment; every interval that
        /// passes makes one more payment due, to be paid by the forced-deactivation check.
        /// </summary>
        private void UpdateUpkeepCostTimers(AbilityAttributes abilityAttributes, Q64 deltaTime)
        {
            // Example with an interval of 1: a timer at 0.75 given a delta of 1.5 reaches 2.25,
            // the loop makes two payments and keeps 0.25 toward the next one. Payments already due
            // from earlier and still unpaid are kept and added to.
            foreach (var upkeepCost in abilityAttributes.UpkeepCosts)
            {
                // Enter fills the dictionary from the same UpkeepCosts list, so every cost should
                // have a timer; if a cost has none, the indexer below throws KeyNotFoundException.
                Assert.True(mUpkeepCostTimers.ContainsKey(upkeepCost),
                    $"{this.GetType().Name} detected a missing upkeep cost timer!");
                var costTimer = mUpkeepCostTimers[upkeepCost];
                Q64 timeSinceLastPayment = costTimer.TimeSinceLastPayment + deltaTime;
                int paymentsToBeMade = costTimer.PaymentsToBeMadeThisTick;
                // An upkeep without an interval is due every tick.
                if (upkeepCost.Interval <= Q64.Zero)
                {
                    timeSinceLastPayment = Q64.Zero;
                    ++paymentsToBeMade;
                }
                // The interval test in the loop condition keeps a zero or negative interval from
                // looping forever, since that case was handled just above.
                while (upkeepCost.Interval > Q64.Zero && timeSinceLastPayment >= upkeepCost.Interval)
                {
                    timeSinceLastPayment -= upkeepCost.Interval;
                    ++paymentsToBeMade;
                }
                // A new timer value replaces the dictionary entry as a whole.
                mUpkeepCostTimers[upkeepCost] = new UpkeepCostTimer(timeSinceLastPayment, paymentsToBeMade);
            }
        }

        /// <summary>
        /// Every upkeep cost of the ability starts a fresh timer, with nothing due.
        /// </summary>
        private static void CreateOrResetUpkeepCostTimers(Dictionary<UpkeepCost, UpkeepCostTimer> upkeepCostTimers, AbilityAttributes abilityAttributes)
        {
            // Clearing first drops timers left from costs of any earlier activation.
            upkeepCostTimers.Clear();
            foreach (var upkeepCost in abilityAttributes.UpkeepCosts)
            {
                upkeepCostTimers[upkeepCost] = UpkeepCostTimer.Default;
            }
        }

        /// <summary>
        /// The ability's cast action, with a fresh state container, runs for the commander that
        /// issued the cast (or the caster's commander): on the caster with the target as
        /// accessory, or on the target entity with the caster as accessory.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void StartCastActionThread(Entity<Sim> entity, AbilityStatePayload payload)
        {
            Ability ability = payload.Ability;
            AbilityAttributes abilityAttributes = ability.Attributes;

            ActionProviderBase onCastActions = abilityAttributes.OnCastActions;
            // A null action provider leaves OnCastAction null, and ExecuteCastAction then treats
            // the cast as an immediate success.
            ability.OnCastAction = onCastActions?.Action;
            ability.OnCastActionState = ability.OnCastAction?.GetStateContainer();

            // The callback object comes from the dependencies' DelegateService and is bound to
            // this state; TerminateCastActionThread later invokes it and releases it if it is
            // releasable.
            AbilityStateThreadTerminatedDelegate terminatedDelegate = payload.ActionDependencies.DelegateService.GetDelegate<AbilityStateThreadTerminatedDelegate>().Initialize(this);
            ability.OnCastActionThreadTerminatedCallback = terminatedDelegate.Execute;

            // A caster-targeted ability targets the caster itself; any other ability uses the
            // first target of the cast input.
            Target<Sim> target = abilityAttributes.TargetSelection == AbilityTargetSelection.Caster
                ? Target<Sim>.Create(entity)
                : AbilityHelpers.GetFirstTarget(entity, ability);
            // The second target, if the input has more than one, reaches the action through the
            // trigger context; otherwise the default target is set, so none is carried over from
            // an earlier cast.
            mActionTriggerContext.SecondaryAccessory = ability.InUseCastInput.Targets.Count > 1 ? ability.InUseCastInput.Targets[1] : default(Target<Sim>);

            mCastActionContext = new ActionContext { EfficiencyScalar = Q64.One };
            if (abilityAttributes.ApplicationType == AbilityApplicationType.RunActionOnTarget)
            {
                // When the target is not an entity, the action runs with Entity None as its
                // principal.
                mCastActionContext.Principal = target.UseTargetEntity ? target.TargetEntity : Entity<Sim>.None;
                mCastActionContext.Accessory = Target<Sim>.Create(entity);
            }
            else
            {
                mCastActionContext.Principal = entity;
                mCastActionContext.Accessory = target;
            }

            // An issuing commander recorded on the cast input wins; otherwise the caster's owning
            // commander runs the thread.
            Entity<Sim> executingCommander = ability.InUseCastInput.IssuingCommander.IsValid
                ? ability.InUseCastInput.IssuingCommander
                : CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(entity);
            mCastActionThread = new ActionThread(executingCommander, entity, mActionTriggerContext);
        }

        /// <summary>
        /// Runs the cast action with this tick's time; once it no longer executes, its thread
        /// ends with the result.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ExecuteCastAction(Entity<Sim> entity, AbilityStatePayload payload, Q64 deltaTime)
        {
            Ability ability = payload.Ability;

            // An ability without a cast action has nothing to run and succeeds at once.
            ActionResult result = ActionResult.Success;
            if (ability.OnCastAction != null)
            {
                // The thread learns how much of this tick it may use before the action executes.
                mCastActionThread.SetRemainingTickTime(deltaTime);
                result = ability.OnCastAction.Execute(ability.OnCastActionState, ref mCastActionContext, payload.ActionDependencies, mCastActionThread);
            }

            // Executing and Ready both keep the thread alive for the next tick; any other result,
            // Success included, ends it now.
            if (result == ActionResult.Executing || result == ActionResult.Ready)
            {
                return;
            }

            TerminateCastActionThread(entity, payload, result);
        }

        /// <summary>
        /// Ends the cast action's thread: the action and its state container are done with, the
        /// terminated callback tells this state, the ability keeps the result, and the order that
        /// asked for the cast learns its outcome.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TerminateCastActionThread(Entity<Sim> entity, AbilityStatePayload payload, ActionResult result)
        {
            Ability ability = payload.Ability;
            ActionThread thread = mCastActionThread;

            // The result is stored before cleanup, on both the state and the ability, so readers
            // still see it after the fields below are cleared.
            mCastActionResult = result;
            ability.LastCastActionResult = result;

            if (ability.OnCastAction != null)
            {
                // ThreadTerminated is called before the container is released, while the action's
                // state is still in place.
                ability.OnCastAction.ThreadTerminated(ability.OnCastActionState);
                ability.OnCastAction.ReleaseStateContainer(ability.OnCastActionState);
            }

            ActionThreadDelegate onTerminated = ability.OnCastActionThreadTerminatedCallback;
            // The callback runs while mCastActionThread still refers to this thread; its owning
            // object is released afterwards if it is releasable.
            onTerminated?.Invoke(thread);
            (onTerminated?.Target as IReleasable)?.Release();

            // Clearing these marks the cast as ended: OnTickState stops calling ExecuteCastAction,
            // and Exit does not terminate a second time.
            mCastActionThread = null;
            ability.OnCastAction = null;
            ability.OnCastActionState = null;
            ability.OnCastActionThreadTerminatedCallback = null;

            AbilityOrder abilityOrder = AbilityOrderHelper.GetAbilityOrder(entity, ability.InUseCastInput.AbilityOrderID, true, false);
            // Only an order without a status gets one, so an earlier outcome is never overwritten:
            // Success becomes AnySuccess, and any other result becomes AllFailure.
            if (abilityOrder != null && abilityOrder.CompletedStatus == AbilityOrderFulfillmentStatus.None)
            {
                abilityOrder.CompletedStatus = result == ActionResult.Success
                    ? AbilityOrderFulfillmentStatus.AnySuccess
                    : AbilityOrderFulfillmentStatus.AllFailure;
            }

            // The event reports the first target as it stands after the action has run.
            payload.EventBroadcaster.Post(AbilityCastedEvent.GetEvent(entity, ability.Attributes, AbilityHelpers.GetFirstTarget(entity, ability)));

            WarnIfCastActionFailed(ability, mCastActionResult);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool ValidateWillingDeactivationOnCastLifetimeElapsed(AbilityStatePayload payload, out AbilityStateBase exitState)
        {
            // The cast throws if the ability's current state is of another type; this static check
            // is reached only from OnTickState.
            var state = (ActivatedAbilityState)payload.Ability.CurrentState;
            if (payload.Ability.Attributes.Lifetime == AbilityCastLifetime.CastAndEnterCooldown)
            {
                // The lifetime of the cast has elapsed once its action has ended and its channel
                // time has passed.
                state.mAbilityCastLifetimeElapsed = state.mCastActionThreadTerminatedTrigger && state.mMinChannelTimeRemaining <= Q64.Zero;
                // Example: the action ends while 0.5 of channel time remains; the state stays
                // active until a later tick brings that time to zero.
                if (!state.mAbilityCastLifetimeElapsed)
                {
                    exitState = null;
                    return false;
                }
            }
            else
            {
                exitState = null;
                return false;
            }
            
            state.WarnIfLifetimeExpiredPrematurely(payload.Ability, state.mCastActionThreadTerminatedTrigger, payload.Ability.Attributes.UseChannelTimeOverride);
            exitState = GetPostActivationState(payload);
            return true;
        }

        /// <summary>
        /// After activation the ability cools down for its cooldown time; without one it goes
        /// straight to the state that follows a cooldown.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static AbilityStateBase GetPostActivationState(AbilityStatePayload payload)
        {
            Q64 cooldownTime = payload.Ability.Attributes.CooldownTime;
            // A zero or negative cooldown skips the cooldown state entirely.
            if (cooldownTime > Q64.Zero)
            {
                // The cooldown state is taken from the shared state pools and set up with this
                // ability's cooldown before it is returned.
                CooldownAbilityState cooldownState = AbilityUtility.ReserveState<CooldownAbilityState>(payload.AbilityStatePools);
                cooldownState.Setup(cooldownTime);
                return cooldownState;
            }

            // With no cooldown, the next state is chosen from the ability's autocast flag.
            return CooldownAbilityState.GetPostCooldownState(payload.Ability.AutocastActive);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Q64 GetMinChannelDuration(Ability ability)
        {
            var attributes = ability.Attributes;
            var minChargeTime = Q64.Zero;

            // With the override the ability stays active for its channel time, however long its
            // action runs.
            if (attributes.UseChannelTimeOverride)
            {
                // Q64.Max keeps a negative ChannelTime from making the minimum negative.
                minChargeTime = Q64.Max(minChargeTime, attributes.ChannelTime);
            }

            return minChargeTime;
        }
        
        /// <summary>
        /// Pretty much just debug logging that is stripped by the conditional.
        /// </summary>
        /// <param name="castActionResult"></param>
        [ConditionalAttribute("DEBUG")]
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void WarnIfCastActionFailed(Ability ability, ActionResult castActionResult)
        {
            if (castActionResult != ActionResult.Success)
            {
                Debug.WriteLine($"Failed to execute {ability.Attributes.Name}, got result {castActionResult}");
            }
        }
        
        [ConditionalAttribute("DEBUG")]
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WarnIfLifetimeExpiredPrematurely(Ability ability, bool actionCompleted, bool channelTimeOverridden)
        {
            if (!actionCompleted && !channelTimeOverridden)
            {
                Debug.WriteLine($"{ability.Attributes.Name} elapsed TIME = {mMinChannelTimeRemaining} (more time remained) BEFORE casting action completion.");
            }
        }

        private static Q64 GetChannelDuration(AbilityAttributes abilityAttributes, Q64 minChannelDuration)
        {
            // Returns the minimum only under the override, so both helpers agree: without the
            // override, the channel time is always zero.
            return abilityAttributes.UseChannelTimeOverride ? minChannelDuration : Q64.Zero;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool ValidateWillingDeactivationForToggleAbility(AbilityStatePayload payload, out AbilityStateBase exitState)
        {
            var state = (ActivatedAbilityState)payload.Ability.CurrentState;
            var ability = payload.Ability;
            var abilityAttributes = payload.Ability.Attributes;
            bool channelTimeElapsed = kMinChannelDurationSeconds.IsZero;

            // An ability cast and held stays active after its action: it lets go once its input
            // has ended (the order that asked for it stopped) and its channel time has passed.
            if (abilityAttributes.Lifetime != AbilityCastLifetime.CastAndHold)
            {
                exitState = null;
                return false;
            }

            // Example: the holding order ends with 1 second of channel time left. The elapsed flag
            // stays false until that second has passed, and then becomes true because the input is
            // no longer valid.
            if (state.mMinChannelTimeRemaining > Q64.Zero)
            {
                channelTimeElapsed = false;
            }
            else
            {
                channelTimeElapsed = !ability.InUseCastInput.IsValid;
            }

            var castActionCompleted = state.mCastActionThreadTerminatedTrigger;
            
            // Both conditions must hold: a held cast whose input ended but whose action is still
            // running stays active.
            if (channelTimeElapsed && castActionCompleted)
            {
                exitState = GetPostActivationState(payload);
                return true;
            }

            exitState = null;
            return false;
        }
        
        /// <summary>
        /// An active ability whose upkeep requirement no longer holds, or whose upkeep due its
        /// payers cannot pay, is forced out of activation; the upkeep due is paid otherwise.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool ValidateForcedDeactivation(Entity<Sim> entity, AbilityStatePayload payload, 
            Dictionary<UpkeepCost, UpkeepCostTimer> upkeepCostTimers, out AbilityStateBase exitState)
        {
            var state = (ActivatedAbilityState)payload.Ability.CurrentState;
            var ability = payload.Ability;
            // The commander is chosen the same way as in StartCastActionThread, so the requirement
            // check and the payment use the commander that issued the cast.
            Entity<Sim> issuingCommander = ability.InUseCastInput.IssuingCommander.IsValid
                ? ability.InUseCastInput.IssuingCommander
                : CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(entity);
            var abilityAttributes = payload.Ability.Attributes;
            // The upkeep requirement is checked, and the upkeep due borrowed, each tick.
            if (!AbilitySimHelpers.ValidateAbility(payload.GameAttributes, issuingCommander, entity, ability.InUseCastInput.Targets, ability,
                    AbilityRequirementsFilter.UpkeepRequirement | AbilityRequirementsFilter.UpkeepCost, ability.InUseCastInput.ManualInput,
                    abilityAttributes.HasUpkeepCosts ? upkeepCostTimers : null))
            {
                // This flag lets Exit's debug check catch a forced deactivation of an ability
                // marked uninterruptible while activated.
                state.mIsForcedDeactivation = true;
                exitState = GetPostActivationState(payload);
                return true;
            }
            
            if (abilityAttributes.HasUpkeepCosts)
            {
                // Paying happens only after the requirement check has passed; the loop below then
                // reads the timers' counts as PayAbilityUpkeepCosts left them.
                AbilitySimHelpers.PayAbilityUpkeepCosts(entity, issuingCommander, payload.GameAttributes, ability, upkeepCostTimers);
                bool anyUpkeepCostUnfulfilled = false;
                
                foreach (var upkeepCost in abilityAttributes.UpkeepCosts)
                {
                    Assert.True(upkeepCostTimers.ContainsKey(upkeepCost),
                        $"{payload.Ability.CurrentState.GetType().Name} did not have a valid UpkeepCostTimer instance for UpkeepCost {upkeepCost}.");
                    
                    var upkeepCostTimer = upkeepCostTimers[upkeepCost];

                    // A payment still due after paying is one its payer could not pay.
                    if (upkeepCostTimer.PaymentsToBeMadeThisTick > 0)
                    {
                        anyUpkeepCostUnfulfilled = true;
                        // One unpaid cost is enough to force deactivation, so the loop stops at
                        // the first one.
                        break;
                    }
                }
                
                if (anyUpkeepCostUnfulfilled)
                {
                    state.mIsForcedDeactivation = true;
                    exitState = GetPostActivationState(payload);
                    return true;
                }
            }

            exitState = null;
            return false;
        }
        
        [ConditionalAttribute("DEBUG")]
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AssertExitAbilityState(Ability ability, bool isForcedDeactivation)
        {
            var abilityAttributes = ability.Attributes;

            // Abilities that may not be interrupted while active are not forcibly deactivated
            Assert.Implies((abilityAttributes.UninterruptibleStateFlags & AbilityStateFlags.Activated) != 0, !isForcedDeactivation,
                $"Illegal deactivation detected for uninterruptible ability [{abilityAttributes.Name}].");
        }
        
        #endregion

        #region State

        /// <summary>
        /// Built once in the constructor from OnAbilityActionThreadTerminated.
        /// </summary>
        public readonly ActionThreadDelegate AbilityActionThreadTerminatedDelegate;
        private static readonly Q64 kMinChannelDurationSeconds = Q64.Zero;
        private const int kPrimeHashNumberMultiplier = 31;

        /// <summary>
        /// Reused across casts; only its SecondaryAccessory changes from one cast to the next.
        /// </summary>
        private readonly AbilityActionTriggerContext mActionTriggerContext;
        /// <summary>
        /// Not null only between StartCastActionThread and TerminateCastActionThread.
        /// </summary>
        private ActionThread mCastActionThread;
        private ActionContext mCastActionContext;
        /// <summary>
        /// Counts down each tick from the channel duration set on Enter, and never goes below zero.
        /// </summary>
        private Q64 mMinChannelTimeRemaining;
        private ActionResult mCastActionResult;
        /// <summary>
        /// Set by the termination callback and read by both willing-deactivation checks.
        /// </summary>
        private bool mCastActionThreadTerminatedTrigger;
        private bool mAbilityCastLifetimeElapsed;
        private bool mIsForcedDeactivation;

        private const int kExpectedMaxUpkeepCosts = 3;
        /// <summary>
        /// Keyed by each UpkeepCost of the ability. The capacity of 3 is only the initial size, and
        /// a dictionary with more costs still grows to hold them.
        /// </summary>
        private readonly Dictionary<UpkeepCost, UpkeepCostTimer> mUpkeepCostTimers =
            new Dictionary<UpkeepCost, UpkeepCostTimer>(kExpectedMaxUpkeepCosts);
        #endregion
    }
}
