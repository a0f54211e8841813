/*
 * Defines the instance-level state machine. It provides a payload carrying the manager, entity
 * process, validator, global attributes, random source, group, instance and pools, plus a tick
 * result with an optional next state and leftover time. The abstract state's Enter and Exit both
 * zero the instance's time in state, and TickState adds the frame's time before the hook.
 * ChangeState exits the current state, enters the new one, and then stores it in the instance's
 * Version.
 */
using Q64 = Carbon.Core.Numerics.Q64;
using Carbon.Core.Numerics;
using Carbon.Core.Pooling;
using Carbon.Core.Repository;
using Carbon.Core.Services;
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// Built per instance by PowerUpGroupStatePayload.GetInstancePayload or directly; all fields
    /// are set once.
    /// </summary>
    public struct PowerUpInstanceStatePayload
    {
        public readonly PowerUpManagerComponent PowerUpManagerComponent;
        public readonly EntityProcess<Sim, SimCreationPayload> EntityProcess;
        public readonly RequirementValidator<Sim> RequirementValidator;
        public readonly PowerUpGlobalAttributes PowerUpGlobalAttributes;
        public readonly Q64.Random Random;
        public readonly PowerUpGroup PowerUpGroup;
        public readonly PowerUpInstance Instance;
        public readonly PoolManager PowerUpStatePools;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public PowerUpInstanceStatePayload(PowerUpManagerComponent powerUpManagerComponent, EntityProcess<Sim, SimCreationPayload> entityProcess, RequirementValidator<Sim> requirementValidator, PowerUpGlobalAttributes powerUpGlobalAttributes, Q64.Random random, PowerUpGroup powerUpGroup, PowerUpInstance instance, PoolManager powerUpStatePools)
        {
            PowerUpManagerComponent = powerUpManagerComponent;
            EntityProcess = entityProcess;
            RequirementValidator = requirementValidator;
            PowerUpGlobalAttributes = powerUpGlobalAttributes;
            Random = random;
            PowerUpGroup = powerUpGroup;
            Instance = instance;
            PowerUpStatePools = powerUpStatePools;
        }
    }

    public struct PowerUpInstanceStateTickResult
    {
        /// <summary>
        /// The open and closed states return null for this from their ticks.
        /// </summary>
        public BasePowerUpInstanceState NextState;
        public Q64.Real RemainingDeltaTime;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public PowerUpInstanceStateTickResult(BasePowerUpInstanceState nextState, Q64.Real remainingDeltaTime)
        {
            NextState = nextState;
            RemainingDeltaTime = remainingDeltaTime;
        }
    }

    public abstract class BasePowerUpInstanceState : IReleasable
    {
        #region BasePowerUpInstanceState

        public abstract PowerUpInstanceStateTickResult OnTickState(Q64.Real deltaTime, PowerUpInstanceStatePayload payload);
        public abstract void OnEnter(PowerUpInstanceStatePayload payload);
        public abstract void OnExit(PowerUpInstanceStatePayload payload);
        public abstract int GetChecksum();

        #endregion

        #region IReleasable

        public abstract void Release();

        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Enter(PowerUpInstanceStatePayload payload)
        {
            // Zeroed first, so OnEnter starts with a fresh count.
            payload.Instance.Version.TimeSpentInState = Q64.Real.Zero;
            OnEnter(payload);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public PowerUpInstanceStateTickResult TickState(Q64.Real deltaTime, PowerUpInstanceStatePayload payload)
        {
            // Added before OnTickState, so the closed state's check includes this frame.
            payload.Instance.Version.TimeSpentInState += deltaTime;
            return OnTickState(deltaTime, payload);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Exit(PowerUpInstanceStatePayload payload)
        {
            // Zeroed before OnExit, so OnExit sees no time spent.
            payload.Instance.Version.TimeSpentInState = Q64.Real.Zero;
            OnExit(payload);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ChangeState(PowerUpInstance instance, BasePowerUpInstanceState newState, PowerUpInstanceStatePayload payload)
        {
            // Actions
            BasePowerUpInstanceState exitState = instance.Version.CurrentState;
            BasePowerUpInstanceState enterState = newState;

            // An instance fresh from SetupSpawnedPowerUp has no current state and is only entered.
            if (!ReferenceEquals(exitState, null))
            {
                exitState.Exit(payload);
            }

            if (!ReferenceEquals(enterState, null))
            {
                enterState.Enter(payload);
            }

            // Stored last, so Exit and Enter still see the old state in Version.CurrentState.
            instance.Version.CurrentState = enterState;
        }
    }
}
