using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Pooling;
using Carbon.Core.Repository;
using Carbon.Core.Services;
using Carbon.Simulation.Analytics;
using Carbon.Simulation.Buff.Components;
using Carbon.Simulation.Data;
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    /// <summary>
    /// One shared instance serves every group, so the three transition flags below are shared
    /// across all groups that use this state.
    /// </summary>
    [PooledType]
    public sealed class ActivePowerUpGroupState : PowerUpGroupStateBase<ActivePowerUpGroupState>, IReleasable
    {
        private const int kPowerUpWeightsCapacity = 8;
        private const int kExpectedMaxWeight = 40;
        /// <summary>
        /// Static scratch collections are reused on every tick and across groups; their contents
        /// are valid only during a single OnTickState call.
        /// </summary>
        private static readonly Collection<int> sPowerUpsScratchlist = new Collection<int>(kPowerUpWeightsCapacity);
        private static readonly Collection<int> sPowerUpWeights = new Collection<int>(kPowerUpWeightsCapacity);
        /// <summary>
        /// Holds one entry per rarity index per BPS100 of weight above the popup threshold, so its
        /// length sets the draw odds.
        /// </summary>
        private static readonly Collection<int> sRarityDrawBag = new Collection<int>(kExpectedMaxWeight);

        private bool mCountdownTransitionSent = false;
        private bool mClosedTransitionSent = false;
        private bool mOpenTransitionSent = false;


        #region IReleasable

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Release()
        {
        }

        #endregion

        #region BasePowerUpState

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnEnter(PowerUpGroupStatePayload payload)
        {
            // Clears each instance's per-activation version data so picks and counts from a
            // previous active phase do not carry over.
            for (int i = 0; i < payload.PowerUpGroup.InstanceCollection.Count; ++i)
            {
                PowerUpInstance instance = payload.PowerUpGroup.InstanceCollection[i];
                instance.ResetVersion();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnExit(PowerUpGroupStatePayload payload)
        {
        }

        /// <summary>
        /// Once time in state is past the countdown range maximum, all work is skipped and the full
        /// delta is returned with no transition.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override PowerUpGroupStateTickResult OnTickState(Real deltaTime, PowerUpGroupStatePayload payload)
        {
            PowerUpGroup group = payload.PowerUpGroup;
            PowerUpManagerAttributes attrs = payload.PowerUpManagerComponent.Attributes;

            Real remainingDeltaTime = deltaTime;
            bool shouldTransition = false;

            bool doClampTimeSpentInState = false;

            // Clamp?
            if (Real.OpGreaterThan(group.TimeSpendInState, attrs.ActiveCountdownTimeRange.Max))
            {
                doClampTimeSpentInState = true;
            }

            if (!doClampTimeSpentInState)
            {
                // Transition to Countdown?
                if (!mCountdownTransitionSent && IsInCountdown(group))
                {
                    // The countdown spawn runs at most once, because the flag is set before any
                    // spawning and is never cleared in this class.
                    if (Real.OpGreaterThan(group.TimeSpendInState, attrs.ActiveCountdownTimeAccessor.Value))
                    {
                        mCountdownTransitionSent = true;
                        // Spawning happens only when every mandatory instance is already tracked
                        // and has been picked up or skipped.
                        if (AllMandatoryInstancesVisited(group))
                        {
                            // Weights are rebuilt from game time before the bag is filled, because
                            // the bag is derived from the current weights.
                            UpdateWeightsWithTimes(attrs, sPowerUpWeights, payload.PowerUpManagerComponent.Entity.GameTime);
                            PopulateRarityDrawBag(attrs, sPowerUpWeights, sRarityDrawBag);
                            bool foundMandatoryPowerUps = false;

                            bool canSpawn;
                            for(int i=0; i< group.InstanceCollection.Count; i++)
                            {
                                PowerUpInstance instance = group.InstanceCollection[i];
                                canSpawn = false;

                                // Is this mandatory?
                                int rarity = 0;
                                PowerUpActionAttributes currentAction = instance.Version.CurrentPowerUpAction;
                                if (currentAction.IsMandatory)
                                {
                                    // Don't spawn it if it has been collected, UNLESS it can be reused
                                    bool hasBeenPickedUp = instance.Version.PickedUpCount > 0;
                                    // A mandatory action that was picked up respawns only if the
                                    // group allows reuse or the instance's mandatory flag is
                                    // already cleared.
                                    canSpawn = !hasBeenPickedUp || group.ReuseAfterPickup || !instance.CanSpawnMandatory;
                                    if(canSpawn)
                                    {
                                        // Clearing the flag marks that this instance's mandatory
                                        // spawn has been used.
                                        instance.CanSpawnMandatory = false;
                                        foundMandatoryPowerUps = true;
                                    }
                                }
                                else if(sPowerUpWeights.Count > 0)
                                {
                                    // Draws a value below BPS100 and compares it with the spawn
                                    // chance on the same scale, so a chance of at least BPS100
                                    // always spawns.
                                    canSpawn = payload.Random.NextLessThanInt32(LGA.Value_BaseAttributes.BPS100) <= currentAction.SpawnChancePerc.Value;
                                }

                                if(canSpawn)
                                {
                                    // Tells the manager a spawn is coming before the entity is
                                    // built.
                                    payload.PowerUpManagerComponent.WillSpawnEntity();
                                    Real spawnTime = attrs.SpawnTimeRange.GetValueInRange(payload.Random.Next());
                                    Entity<Sim> entity = payload.EntityProcess.BuildEntityFromAttributesAsChildOfEntity(payload.PowerUpManagerComponent.Entity, currentAction.PowerUpAttributes, new SimCreationPayload { SpawnTime = spawnTime });
                                    // Apply item to entity
                                    payload.RequirementValidator.AssignTo(entity);
                                    // Validator state is reset after each assignment so the next
                                    // spawned entity starts clean.
                                    payload.RequirementValidator.ResetStates();

                                    // Reset version
                                    instance.Version.CurrentPowerUpAction = currentAction;
                                    instance.Version.CurrentPowerUpAttributes = currentAction.PowerUpAttributes;
                                    instance.Version.PickedUpCount = 0;

                                    PowerUpInstance.SetupSpawnedPowerUp(entity, instance, payload.PowerUpManagerComponent);

                                    // Start plotting the "next" new power up immediately.
                                    instance.Version.NextPowerUpActionAttributes = PowerUpManagerComponent.GetPowerUpAction(sRarityDrawBag, attrs, payload.Random);
                                }
                            }

                            if(foundMandatoryPowerUps)
                            {
                                // The tracker is cleared only when a mandatory spawn occurred, so
                                // the mandatory cycle can start again.
                                group.MandatoryTracker.Clear();
                            }
                        }
                    }
                }

                // Transition to closed?
                if (!mClosedTransitionSent && IsInClosedState(group))
                {
                    // The overshoot past the active maximum is returned so the caller can spend it
                    // in the closed state within the same frame.
                    if (Real.OpGreaterThanOrEqual(group.TimeSpendInState, attrs.ActiveTimeRange.Max))
                    {
                        mClosedTransitionSent = true;
                        shouldTransition = true;
                        remainingDeltaTime = group.TimeSpendInState - attrs.ActiveTimeRange.Max;
                        // The state change happens here, and the result also names the closed
                        // state as the next state.
                        ChangeState(group, ClosedPowerUpGroupState.Instance, payload);
                    }
                }

            }

            return new PowerUpGroupStateTickResult(shouldTransition ? ClosedPowerUpGroupState.Instance : null, remainingDeltaTime);
        }

        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsInCountdown(PowerUpGroup group)
        {
            // All three checks test whether the group is in this active state, not in any distinct
            // countdown, closed or open state.
            return group.CurrentState is ActivePowerUpGroupState;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsInClosedState(PowerUpGroup group)
        {
            return group.CurrentState is ActivePowerUpGroupState;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsInOpenState(PowerUpGroup group)
        {
            return group.CurrentState is ActivePowerUpGroupState;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void UpdateWeightsWithTimes(PowerUpManagerAttributes attrs, Collection<int> weights, Real totalGameTime)
        {
            // Calculate the total bag weights
            for (int j = 0; j < PowerUpManagerComponent.kNumRarities; ++j)
            {
                Range<int> rarityAttr = attrs.RarityChance[j];
                switch (attrs.RarityCurve[j])
                {
                    case PowerUpManagerAttributes.PowerUpRarityCurveType.Linear:
                        // A zero NumSecondsToMaxChances makes this division undefined.
                        weights[j] = (int)Interpolate.Linear(rarityAttr.Begin, rarityAttr.End, Min(attrs.NumSecondsToMaxChances.Value, totalGameTime) / attrs.NumSecondsToMaxChances.Value);
                        break;
                    case PowerUpManagerAttributes.PowerUpRarityCurveType.Logarithmic:
                        weights[j] = (int)Interpolate.Logarithmic(rarityAttr.Begin, rarityAttr.End, Min(attrs.NumSecondsToMaxChances.Value, totalGameTime) / attrs.NumSecondsToMaxChances.Value);
                        break;
                    case PowerUpManagerAttributes.PowerUpRarityCurveType.None:
                        weights[j] = rarityAttr.Begin;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void PopulateRarityDrawBag(PowerUpManagerAttributes powerUpManagerAttributes, Collection<int> weights, Collection<int> rarityDrawBag)
        {
            int w = powerUpManagerAttributes.WeightToStartShowingPopups;
            rarityDrawBag.Clear();
            for (int i = 0; i < weights.Count; ++i)
            {
                if (weights[i] >= w)
                {
                    int reps = (weights[i] - w) / LGA.Value_BaseAttributes.BPS100;
                    for (int j = 0; j < reps; ++j)
                    {
                        rarityDrawBag.Add(i);
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool AllMandatoryInstancesVisited(PowerUpGroup group)
        {
            bool allVisited = true;
            Collection<PowerUpInstance> instances = group.InstanceCollection;
            for (int i = 0; i < group.InstanceCollection.Count; ++i)
            {
                PowerUpInstance instance = instances[i];

                // Is instance mandatory?
                PowerUpActionAttributes currentAction = instance.Version.CurrentPowerUpAction;
                if (currentAction.IsMandatory)
                {
                    // Adding to the tracker returns kInvalidIndex when the instance is already
                    // present, and that result marks the group as not fully visited.
                    int tracked = group.MandatoryTracker.Add(instance);
                    if (tracked == SELRENEXHashSet<PowerUpInstance>.kInvalidIndex)
                    {
                        allVisited = false;
                    }

                    // Don't spawn it if it has been collected, UNLESS it can be reused
                    bool hasBeenPickedUp = instance.Version.PickedUpCount > 0;
                    // This adds the instance a second time, so the check depends on the first Add
                    // above having already inserted it.
                    if(!group.ReuseAfterPickup
                        && !instance.CanSpawnMandatory
                        && group.MandatoryTracker.Add(instance) == SELRENEXHashSet<PowerUpInstance>.kInvalidIndex)
                    {
                        continue;
                    }

                    if (!hasBeenPickedUp)
                    {
                        allVisited = false;
                    }
                }
            }
            return allVisited;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("DEBUG")]
        private static void AssertThatPowerUpInstancesHaveNoState(Collection<PowerUpInstance> instances)
        {
            for (int i = 0; i < instances.Count; ++i)
            {
                PowerUpInstance instance = instances[i];
                Console.WriteLine($"Released power up with action {instance.Version.CurrentPowerUpAction?.ResourcePath ?? "[NULL]"}");
                if (!ReferenceEquals(instance.Version.CurrentPowerUpAction, null))
                {
                    Assert.SoftAssert(ReferenceEquals(instance.Version.CurrentPowerUpAction, null), $"Released power up {instance.Version.CurrentPowerUpAction.ResourcePath}");
                }
            }
        }

        #region IChecksumable
        [MethodImpl(MethodImplOptions.NoInlining)]
        public sealed override int GetChecksum()
        {
            // The flag weights 1, 2 and 3 can collide, because countdown and closed together sum
            // to the same value as open alone.
            unchecked
            {
                return base.GetChecksum()
                    + (mCountdownTransitionSent ? 1 : 0)
                    + (mClosedTransitionSent ? 2 : 0)
                    + (mOpenTransitionSent ? 3 : 0)
                    ;
            }
        }
        #endregion
    }
}
