/*
 * Runs a power-up group's active phase. Once the group has spent the manager's countdown time
 * here, it spawns power-ups at up to SimultaneousActivationCount of its locations. Once countdown
 * plus maximum activation time has passed, it moves the group to the closed state. A spawn first
 * builds per-rarity weights from the manager's attributes and the game time, expands them into a
 * draw bag, then walks the locations from a random start: the first location allowed gets the
 * mandatory power-up and the others draw theirs. Flags on the state object, cleared in OnEnter,
 * keep the spawn and the close from repeating within one activation.
 */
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
    [PooledType]
    public sealed class ActivePowerUpGroupState : PowerUpGroupStateBase<ActivePowerUpGroupState>, IReleasable
    {
        /// <summary>
        /// Starting capacity given to the two per-rarity scratch lists.
        /// </summary>
        private const int kPowerUpWeightsCapacity = 8;
        /// <summary>
        /// Starting capacity given to the rarity draw bag.
        /// </summary>
        private const int kExpectedMaxWeight = 40;
        private static readonly Collection<int> sPowerUpsScratchlist = new Collection<int>(kPowerUpWeightsCapacity);
        /// <summary>
        /// Per-rarity weights, rebuilt by UpdateWeightsWithTimes before each spawn and then read by
        /// PopulateRarityDrawBag; being static, it is shared by every group that uses this state.
        /// </summary>
        private static readonly Collection<int> sPowerUpWeights = new Collection<int>(kPowerUpWeightsCapacity);
        /// <summary>
        /// Holds one entry per rarity index per unit of its weight, so its length sets the draw
        /// odds.
        /// </summary>
        private static readonly Collection<int> sRarityDrawBag = new Collection<int>(kExpectedMaxWeight);

        /// <summary>
        /// Set once the countdown spawn has run in the current activation.
        /// </summary>
        private bool mCountdownTransitionSent = false;
        /// <summary>
        /// Set once the group has been moved to closed; from then on each tick does nothing.
        /// </summary>
        private bool mClosedTransitionSent = false;
        /// <summary>
        /// Cleared on enter and counted in the checksum.
        /// </summary>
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
            // Every location in the group has its version reset at the start of each activation,
            // before any power-up is placed.
            for (int i = 0; i < payload.PowerUpGroup.InstanceCollection.Count; ++i)
            {
                PowerUpInstance instance = payload.PowerUpGroup.InstanceCollection[i];
                instance.ResetVersion();
            }

            // The transitions belong to one activation, so each activation starts with none sent.
            mCountdownTransitionSent = false;
            mClosedTransitionSent = false;
            mOpenTransitionSent = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnExit(PowerUpGroupStatePayload payload)
        {
        }

        /// <summary>
        /// Once the countdown is over the group's locations spawn their power-ups; once the
        /// maximum activation time has passed as well, the group closes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override PowerUpGroupStateTickResult OnTickState(Real deltaTime, PowerUpGroupStatePayload payload)
        {
            PowerUpGroup group = payload.PowerUpGroup;
            PowerUpManagerComponent manager = payload.PowerUpManagerComponent;
            PowerUpManagerAttributes attrs = manager.Attributes;

            // Unless the group closes on this tick, the whole deltaTime is handed back unchanged.
            Real remainingDeltaTime = deltaTime;
            bool shouldTransition = false;

            bool doClampTimeSpentInState = false;
            // The group closes this long after entering; for example, a countdown of 10 and a
            // maximum activation of 30 close it at 40.
            Real activeTime = manager.CountdownTime + manager.MaximumActivationTime;

            // Clamp?
            if (mClosedTransitionSent)
            {
                // After closing, the tick skips both checks and returns no next state with the
                // full deltaTime.
                doClampTimeSpentInState = true;
            }

            if (!doClampTimeSpentInState)
            {
                // Transition to Countdown?
                if (!mCountdownTransitionSent && IsInCountdown(group))
                {
                    // The countdown spawn runs at most once per activation, because the flag is
                    // set before any spawning.
                    if (Real.OpGreaterThanOrEqual(group.TimeSpendInState, manager.CountdownTime))
                    {
                        mCountdownTransitionSent = true;
                        // Weights are recomputed at the moment of spawning, so time-based weights
                        // follow the game time at this point.
                        UpdateWeightsWithTimes(attrs, sPowerUpWeights, manager.GameTime);
                        PopulateRarityDrawBag(attrs, sPowerUpWeights, sRarityDrawBag);
                        bool foundMandatoryPowerUps = false;
                        int activations = 0;

                        // The locations are taken in order from a drawn one, so each gets its turn.
                        int count = group.InstanceCollection.Count;
                        // Random start index; with 4 locations and a draw of 2, the visiting order
                        // is 2, 3, 0, 1.
                        int first = payload.Random.Next(count);
                        // Stops after SimultaneousActivationCount successful spawns or once every
                        // location has been tried; skipped locations do not count toward the
                        // limit.
                        for (int j = 0; j < count && activations < manager.SimultaneousActivationCount; j++)
                        {
                            PowerUpInstance instance = group.InstanceCollection[(first + j) % count];

                            // Is this mandatory? One location that may spawn it gets the
                            // mandatory power-up, the others draw theirs.
                            PowerUpActionAttributes currentAction;
                            if (!foundMandatoryPowerUps && manager.MandatoryPowerUp != null && instance.CanSpawnMandatory)
                            {
                                currentAction = manager.MandatoryPowerUp;
                                // Set before the crate is built, so the mandatory power-up is
                                // given to at most one location per spawn, even if that location's
                                // crate is not made.
                                foundMandatoryPowerUps = true;
                            }
                            else
                            {
                                // Non-mandatory locations draw their action using the rarity bag
                                // filled above.
                                currentAction = PowerUpManagerComponent.GetPowerUpAction(sRarityDrawBag, attrs, payload.Random);
                            }

                            if (currentAction == null)
                            {
                                // No action means this location gets no power-up in this
                                // activation.
                                continue;
                            }

                            // The manager is told before the crate is built, and this call happens
                            // even when building then fails.
                            payload.PowerUpManagerComponent.WillSpawnEntity();
                            Entity<Sim> entity = PowerUpHelper.BuildPowerUpEntity(payload.EntityProcess, currentAction, instance.Position, instance.Orientation, instance.Commander);
                            if (!entity.IsValid)
                            {
                                // BuildPowerUpEntity returns no entity when the action has no
                                // resolvable crate blueprint, so the location stays empty and is
                                // not counted.
                                continue;
                            }

                            // Reset version
                            instance.Version.ActionAttributes = currentAction;
                            instance.Version.PickedUpCount = 0;

                            // Ties the new crate to this location and clears the location's
                            // instance state and time in state.
                            PowerUpInstance.SetupSpawnedPowerUp(entity, instance, payload.PowerUpManagerComponent);
                            ++activations;
                        }
                    }
                }

                // Transition to closed?
                if (!mClosedTransitionSent && IsInClosedState(group))
                {
                    // The overshoot past the active time is returned so the caller can spend it
                    // in the closed state within the same frame.
                    if (Real.OpGreaterThanOrEqual(group.TimeSpendInState, activeTime))
                    {
                        mClosedTransitionSent = true;
                        shouldTransition = true;
                        // Computed before ChangeState, because entering the closed state zeroes
                        // TimeSpendInState; at 41.5 spent with an active time of 40, 1.5 is
                        // returned.
                        remainingDeltaTime = group.TimeSpendInState - activeTime;
                        // ChangeState exits this state and enters the closed one right away; the
                        // result below also names the closed state.
                        ChangeState(group, ClosedPowerUpGroupState.Instance, payload);
                    }
                }

            }

            return new PowerUpGroupStateTickResult(shouldTransition ? ClosedPowerUpGroupState.Instance : null, remainingDeltaTime);
        }

        #endregion

        /// <summary>
        /// Each of these three checks tests only whether the group's current state is an
        /// ActivePowerUpGroupState.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsInCountdown(PowerUpGroup group)
        {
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

        /// <summary>
        /// One weight per rarity: each properties entry adds its weight, or the weight of the
        /// last of its time tuples that the game time has reached.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void UpdateWeightsWithTimes(PowerUpManagerAttributes attrs, Collection<int> weights, Real totalGameTime)
        {
            // Refilled with one zero per rarity before summing, so a null PropertiesCollection
            // leaves every weight at zero.
            weights.Clear();
            for (int j = 0; j < PowerUpManagerComponent.kNumRarities; ++j)
            {
                weights.Add(0);
            }

            if (attrs.PropertiesCollection == null)
            {
                return;
            }

            // Calculate the total bag weights
            foreach (PowerUpCollectionProperties properties in attrs.PropertiesCollection)
            {
                int weight = properties.Weight;
                if (properties.TimeWeightTuples != null)
                {
                    // Tuples are checked in stored order, and each one whose time is reached
                    // overwrites the weight; base 5 with tuples (10 to 8, 20 to 12) at game time
                    // 15 gives 8.
                    foreach (var timeWeight in properties.TimeWeightTuples)
                    {
                        if (Real.OpGreaterThanOrEqual(totalGameTime, timeWeight.Key))
                        {
                            weight = timeWeight.Value;
                        }
                    }
                }
                // Entries of the same rarity add together; the rarity's integer value must be
                // below kNumRarities to index the list.
                weights[(int)properties.Rarity] += weight;
            }
        }

        /// <summary>
        /// Holds one entry per rarity index per unit of its weight, so its length sets the draw
        /// odds.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void PopulateRarityDrawBag(PowerUpManagerAttributes powerUpManagerAttributes, Collection<int> weights, Collection<int> rarityDrawBag)
        {
            // Weights 2, 0, 1 give the bag 0, 0, 2; a zero or negative weight adds no entries, and
            // all-zero weights leave the bag empty.
            rarityDrawBag.Clear();
            for (int i = 0; i < weights.Count; ++i)
            {
                int reps = weights[i];
                for (int j = 0; j < reps; ++j)
                {
                    rarityDrawBag.Add(i);
                }
            }
        }

        /// <summary>
        /// Compiled in only when DEBUG is defined; otherwise calls to it are removed. It logs each
        /// instance's action name and soft-asserts that none still holds an action.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("DEBUG")]
        private static void AssertThatPowerUpInstancesHaveNoState(Collection<PowerUpInstance> instances)
        {
            for (int i = 0; i < instances.Count; ++i)
            {
                PowerUpInstance instance = instances[i];
                System.Console.WriteLine($"Released power up with action {instance.Version.ActionAttributes?.Name ?? "[NULL]"}");
                if (!ReferenceEquals(instance.Version.ActionAttributes, null))
                {
                    Assert.SoftAssert(ReferenceEquals(instance.Version.ActionAttributes, null), $"Released power up {instance.Version.ActionAttributes.Name}");
                }
            }
        }

        #region IChecksumable
        [MethodImpl(MethodImplOptions.NoInlining)]
        public sealed override int GetChecksum()
        {
            // The flags add 1, 2 and 3 on top of the type-name hash; unchecked lets the sum wrap
            // instead of throwing.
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
