using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Pooling;
using Carbon.Simulation.Abilities;
using Carbon.Simulation.Data.Actions;
using Carbon.Simulation.Data.ReactionRules;
using Carbon.Simulation.Data.ReactionRules.Predicates;
using EventBus = Carbon.Core.Events.EventBus;
using Q64 = Carbon.Core.Numerics.Q64.Real;

namespace Carbon.Simulation
{
    [PooledType]
    public sealed class ActivatedAbilityState : AbilityStateBase, IReleasable
    {
        [Obsolete("Parameterless constructor required for pooling; not intended for use from code.")]
        public ActivatedAbilityState()
            : base(AbilityStateFlags.None)
        {
            AbilityActionThreadTerminatedDelegate = OnAbilityActionThreadTerminated;
        }

        public void Setup()
        {
            // Only set up things that need to have a certain state when initialized *once*
            // Everything else needs to be set up in Enter(), since we may exit and re-enter this state.
        }

        void IReleasable.Release()
        {
            foreach (var timer in mUpkeepCostTimers.Values)
            {
                timer.Release();
            }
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
            Ability ability = payload.Source;
            var abilities = entity.GetComponentData<ExternalAbilities>();

            if (ability.AbilityAttributes.HasUpkeepCosts)
            {
                CreateOrResetUpkeepCostTimers(mUpkeepCostTimers, ability.AbilityAttributes);
            }
            
            AssertPersistentAbilityState(ability);

            // We should have either 1 or 2 entries in the queue at this point.
            Assert.True(abilities.ActivationsSize > 0, $"Entering state {ActivatedAbilityController.ActivatedStateName} but there is nothing in the ability queue.");
            Assert.True(abilities.ActivationsSize < 3, $"Entering state {ActivatedAbilityController.ActivatedStateName} but there are {abilities.ActivationsSize} entries in the queue, and (max - 1) == 2 should have been consumed by the previous state.");

            // If we have a queued activation beyond the one that gave us control, kickstart the new activation here by exiting activated.
            if (abilities.Activations[abilities.ActivationsSize - 1].ID != abilities.ActiveActivation.ID)
            {
                ForceExitState = true;
                return;
            }

            TimeRemaining = abilities.ActiveActivation.CastTime;
            var minChargeDuration = GetMinChannelDuration(payload.Source);
            mMinChannelTimeRemaining = GetChannelDuration(ability.AbilityAttributes, minChargeDuration);

            mAbilityCastLifetimeElapsed = false;
            mCastActionThreadTerminatedTrigger = false;
            mIsForcedDeactivation = false;

            // Applying tags, effects
            ApplyAbilityEffectsToEntities(entity, payload, payload.Source.AbilityAttributes.EffectPresets);
            foreach (var subAbility in ability.GetSubAbilities())
            {
                ApplyAbilityEffectsToEntities(entity, payload, subAbility.AbilityAttributes.EffectPresets);
            }
        }

        public override void Exit(Entity<Sim> entity, AbilityStatePayload payload)
        {
            Ability ability = payload.Source;
            // Reset flags and triggers so that if we ever Enter() this state again, we do it entirely fresh
            mCastActionThreadTerminatedTrigger = false;
            mAbilityCastLifetimeElapsed = false;
            
            payload.Sim.RemoveEntityComponent(entity, typeof(KillMovingConformer));
            
            AssertExitAbilityState(ability, mIsForcedDeactivation);

            // Remove an unmodifiable effect to clean up
            if (ability.AbilityAttributes.IsToggleAbility)
            {
                ability.TogglePowerLevel = PowerLevel.Unmodifiable;
            }

            TerminateToggleAbilityEffects(ability, payload.EventBroadcaster);

            var activeActivation = ability.ActiveActivation;
            if (activeActivation.CastTime > Q64.Zero)
            {
                // Destroy any summoned units
                foreach (var summonedEntityHandle in activeActivation.SummonedUnits)
                {
                    entity.GetSim(out var sim);
                    var summonedEntity = sim.EntityList.GetMatchingEntity(summonedEntityHandle);
                    if (summonedEntity.IsAlive)
                    {
                        payload.Sim.InstantDestroyEntity(summonedEntity);
                    }
                }
            }
            
            var abilityAttributes = activeActivation.Ability.AbilityAttributes;

            if (abilityAttributes.RemoveOnDeactivation)
            {
                entity.GetSim(out var sim);
                ExternalAbilities extAbilities = entity.GetComponentData<ExternalAbilities>();
                extAbilities.RemoveAbility(sim, entity, abilityAttributes.Id);
            }
        }

        protected override Q64 AdvanceStateTime(AbilityStatePayload payload, Q64 processorTimeRemaining)
        {
            return Q64.Zero;
        }

        protected override AbilityStateBase OnTickState(Entity<Sim> entity, AbilityStatePayload payload, Q64 deltaTime)
        {
            Ability ability = payload.Source;
            var abilityAttributes = ability.AbilityAttributes;
            
            if (abilityAttributes.HasUpkeepCosts)
            {
                UpdateUpkeepCostTimers(ability.AbilityAttributes, deltaTime);
            }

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
            
            unchecked
            {
                hashCode = (hashCode * kPrimeHashNumberMultiplier) + mAbilityCastLifetimeElapsed.GetHashCode();
                hashCode = (hashCode * kPrimeHashNumberMultiplier) + mCastActionResult.GetHashCode();
                hashCode = (hashCode * kPrimeHashNumberMultiplier) + mCastActionThreadTerminatedTrigger.GetHashCode();
                hashCode = (hashCode * kPrimeHashNumberMultiplier) + mMinChannelTimeRemaining.GetHashCode();
                hashCode = (hashCode * kPrimeHashNumberMultiplier) + mUpkeepCostTimers.GetHashCode();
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
            mCastActionThreadTerminatedTrigger = true;
            mCastActionResult = thread.Status;
        
            var sim = thread.Sim;
            var entityID = thread.OwningEntity;

            Assert.True(sim.EntityList.IsAlive(entityID), $"Somehow got a dead owning entity when attempting {this.ToString()}.");
            
            var entity = sim.EntityList.GetEntity(entityID);
            var extAbilities = entity.GetComponentData<ExternalAbilities>();
            var actQueue = sim.GetEntityComponents(entity).BehaviorPriorities.Queue;
            var activeActivation = extAbilities.ActiveActivation;
            var ability = activeActivation.Ability;
            activeActivation.ActionThread = null;
            mCastActionResult = thread.Status;
            
            Assert.True(activeActivation.Ability.Id == thread.PrimaryAction.Id);

            foreach (var rule in ability.AbilityAttributes.ReactionRules)
            {
                switch (rule.ActionPredicate.Type)
                {
                    case ReactionPredicateType.ActionSucceeded:
                        if (thread.Status == ActionResult.Success)
                        {
                            foreach (var result in rule.ActionSucceededArguments.Results)
                            {
                                result.Apply(ability, sim, entity, activeActivation.AsAgent, default, activeActivation.CasterInfo.Position);
                            }
                        }
                        break;
                    case ReactionPredicateType.ActionActivated:
                        break;
                    case ReactionPredicateType.ActionFailed:
                        if (thread.Status == ActionResult.Failure)
                        {
                            foreach (var result in rule.ActionFailedArguments.Results)
                            {
                                result.Apply(ability, sim, entity, activeActivation.AsAgent, default, activeActivation.CasterInfo.Position);
                            }
                        }
                        break;
                    case ReactionPredicateType.ActionTerminated:
                        break;
                    case ReactionPredicateType.AttackLanded:
                        break;
                    case ReactionPredicateType.HeroDamageDealt:
                        break;
                    case ReactionPredicateType.VitalDamageDealt:
                        break;
                    case ReactionPredicateType.DamageTaken:
                        break;
                    case ReactionPredicateType.VitalDamageTaken:
                        break;
                    case ReactionPredicateType.HeroKnockedBack:
                        break;
                    case ReactionPredicateType.HeroStunned:
                        break;
                    case ReactionPredicateType.HeroReceivedEnergy:
                        break;
                    case ReactionPredicateType.UnitGroupGainedExperience:
                        break;
                    case ReactionPredicateType.UnitGroupGainedLevel:
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            WarnIfCastActionFailed(ability, mCastActionResult);
        }
        
        #endregion
        
        #region Utilities

        private void UpdateUpkeepCostTimers(AbilityAttributes abilityAttributes, Q64 deltaTime)
        {
            foreach (var upkeepCost in abilityAttributes.UpkeepCosts)
            {
                Assert.True(mUpkeepCostTimers.ContainsKey(upkeepCost),
                    $"{this.GetType().Name} detected a missing upkeep cost timer!");
                var costTimer = mUpkeepCostTimers[upkeepCost];
                costTimer.TimeRemaining -= deltaTime;
            }
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool ValidateWillingDeactivationOnCastLifetimeElapsed(AbilityStatePayload payload, out AbilityStateBase exitState)
        {
            if (payload.Activation.CastTime > 0)
            {
                if (payload.Source.AbilityAttributes.RemoveOnDeactivation)
                {
                    payload.Abilities.RemoveAbility(payload.Sim, payload.Entity, payload.Source.AbilityAttributes.Id);
                }
                else
                {
                    exitState = null;
                    return false;
                }
            }
            else
            {
                throw new InvalidOperationException();
            }
            
            exitState = StateTransitionUtility.ExitOrLoopBack(payload);
            return true;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool DoesAbilityAutocastOnDeactivation(Ability ability)
        {
            return !(ability.AbilityAttributes.HasCastFilters
                     || ability.AbilityAttributes.AutocastCondition == AutoCastConditionType.Never);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void TerminateToggleAbilityEffects(Ability ability, IEventBroadcaster eventBroadcaster)
        {
            if (!ability.AbilityAttributes.IsToggleAbility)
            {
                return;
            }

            var entity = ability.ActiveActivation.CasterEntity;
            var tagSet = entity.GetComponentData<AttachedTagSet>(out var isTagSetAttached);

            // Deactivate any ongoing effects that are tied to this ability's casting
            foreach (var effectInstance in ability.ActiveActivation.AppliedEffectModifiers)
            {
                var effectAttributes = effectInstance.EffectAttribs;
                if ((effectAttributes.EffectFlags & ModifierFlag.AffectsCaster) > 0
                    || effectAttributes.GrantsUnitControl
                    || effectAttributes.DamagesCaster)
                {
                    effectInstance.ForceExpire(ability.ActiveActivation);
            
                    eventBroadcaster.BroadcastEvent(EffectExpiredEvent.GetEvent(effectAttributes.Id, entity,
                        entity));
                }
            }
                        
            // Remove tags from ourselves that are tied to our cast
            if (isTagSetAttached)
            {
                foreach (var tagData in ability.ActiveActivation.AppliedTags)
                {
                    tagSet.RemoveTagAll(tagData.TagId);
                }
            }
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Q64 GetMinChannelDuration(Ability ability)
        {
            var attributes = ability.AbilityAttributes;
            var minChargeTime = attributes.MinimumToggleDuration;
            
            // Abilities always cast for at least 100ms
            Q64 minCastTime = 0.1f;

            if (attributes.RequiresChannelTime)
            {
                minChargeTime = Q64.Max(minChargeTime, minCastTime);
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
                Debug.WriteLine($"Failed to execute {ability.AbilityAttributes.Id}, got result {castActionResult}");
            }
        }
        
        [ConditionalAttribute("DEBUG")]
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WarnIfLifetimeExpiredPrematurely(Ability ability, bool actionCompleted, bool channelTimeOverridden)
        {
            if (!actionCompleted && !channelTimeOverridden)
            {
                Debug.WriteLine($"{ability.AbilityAttributes.Id} elapsed TIME = {TimeRemaining} (more time remained) BEFORE casting action completion.");
            }
        }

        private static Q64 GetChannelDuration(AbilityAttributes abilityAttributes, Q64 minChannelDuration)
        {
            return abilityAttributes.RequiresChannelTime ? minChannelDuration : Q64.Zero;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool ValidateWillingDeactivationForToggleAbility(AbilityStatePayload payload, out AbilityStateBase exitState)
        {
            var state = (ActivatedAbilityState)payload.CurrentState;
            var ability = payload.Source;
            var abilityAttributes = payload.Source.AbilityAttributes;
            bool channelTimeElapsed = kMinChannelDurationSeconds.IsZero();

            // Exit extraneous autocast abilities after the cast action terminates
            //         NOTE:
            // A deactivated ability still receives commands; it is just masked to issue no action threads (see AbilityStateController::GetAutoCommand)
            // Further, the ability's graph directs the FSM to exit the "activated" state, which marks the ToggleOn flag, and return & stop with the "idle" state (ready to recast)
            // Finally, the first "castIdle" state of the idle graph checks for ActionThread::Failure and returns us back into the idle state.  This way we don't infinitely
            //    loop any standard/continuous cast acts.
            //
            if (state.mMinChannelTimeRemaining.IsGreaterThan(Q64.Zero))
            {
                channelTimeElapsed = false;
            }
            else if (kMinChannelDurationSeconds.IsGreaterThan(Q64.Zero)
                  && abilityAttributes.AutoCancelChanneling)
            {
                channelTimeElapsed = true;
            }
            else
            {
                channelTimeElapsed = !ability.ActiveActivation.AutoCastEnabled;
            }

            var castActionCompleted = state.mCastActionThreadTerminatedTrigger;
            
            if (channelTimeElapsed && castActionCompleted)
            {
                exitState = StateTransitionUtility.ExitOrLoopBack(payload);
                return true;
            }

            exitState = null;
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool ValidateForcedDeactivation(Entity<Sim> entity, AbilityStatePayload payload, 
            Dictionary<UpkeepCost, UpkeepCostTimer> upkeepCostTimers, out AbilityStateBase exitState)
        {
            if (!payload.Source.IsEnabled)
            {
                exitState = StateTransitionUtility.ExitOrLoopBack(payload, null, true);
                return true;
            }
            
            var abilityAttributes = payload.Source.AbilityAttributes;
            if (abilityAttributes.HasUpkeepCosts)
            {
                bool anyUpkeepCostUnfulfilled = false;
                
                foreach (var upkeepCost in abilityAttributes.UpkeepCosts)
                {
                    Assert.True(upkeepCostTimers.ContainsKey(upkeepCost),
                        $"{payload.CurrentState.GetType().Name} did not have a valid UpkeepCostTimer instance for UpkeepCost {upkeepCost}.");
                    
                    var upkeepCostTimer = upkeepCostTimers[upkeepCost];

                    if (upkeepCostTimer.TimeRemaining <= 0)
                    {
                        anyUpkeepCostUnfulfilled = true;
                        break;
                    }
                }
                
                if (anyUpkeepCostUnfulfilled)
                {
                    exitState = StateTransitionUtility.ExitOrLoopBack(payload);
                    return true;
                }
            }

            exitState = null;
            return false;
        }
        
        [ConditionalAttribute("DEBUG")]
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AssertPersistentAbilityState(Ability ability)
        {
            if (!ShouldPreserveAbility(ability))
                return;

            if (!this.ReceivesActionControl)
            {
                Debug.WriteLine($"Persistent AbilityStateManager instance is not able to take control of attached Ability instances!" +
                                 $"{ability.Name} won't be able to take off until the ability controller can pick up the next ability overriding this one." +
                                 $"Attached Ability ActionCustomizationFlags = {ability.AbilityAttributes.ActionCustomizationsFlag}");
            }
        }
        
        [ConditionalAttribute("DEBUG")]
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AssertExitAbilityState(Ability ability, bool isForcedDeactivation)
        {
            var abilityAttributes = ability.AbilityAttributes;

            // Persistent abilities may not be forcibly deactivated
            Assert.Implies(ShouldPreserveAbility(ability), CheckMinChannelTimeElapsed(ability) && !isForcedDeactivation,
                $"Illegal deactivation detected for persistent ability [{abilityAttributes.Id}].");
        }
        
        #endregion

        #region State

        public readonly ActionThreadDelegate AbilityActionThreadTerminatedDelegate;
        private static readonly Q64 kMinChannelDurationSeconds = Q64.Zero;

        private Q64 mMinChannelTimeRemaining;
        private ActionResult mCastActionResult;
        private bool mCastActionThreadTerminatedTrigger;
        private bool mAbilityCastLifetimeElapsed;
        private bool mIsForcedDeactivation;

        private const int kExpectedMaxUpkeepCosts = 3;
        private readonly Dictionary<UpkeepCost, UpkeepCostTimer> mUpkeepCostTimers =
            new Dictionary<UpkeepCost, UpkeepCostTimer>(kExpectedMaxUpkeepCosts);
        #endregion
    }
}
