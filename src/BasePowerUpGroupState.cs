/*
 * Defines the shared machinery of the power-up group state machine. It provides a payload that
 * bundles the services a state needs, a tick result naming an optional next state and leftover
 * time, and an abstract state whose Enter, TickState and Exit wrap the subclass hooks. Enter
 * zeroes the group's time in state before OnEnter, and TickState adds the frame's time before
 * OnTickState. ChangeState exits the group's current state, enters the new one, and only then
 * stores it.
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
    /// Passed by value to every group state call; all fields are readonly references set once in
    /// the constructor.
    /// </summary>
    public struct PowerUpGroupStatePayload
    {
        public readonly PowerUpManagerComponent PowerUpManagerComponent;
        public readonly EntityProcess<Sim, SimCreationPayload> EntityProcess;
        public readonly RequirementValidator<Sim> RequirementValidator;
        public readonly PowerUpGlobalAttributes PowerUpGlobalAttributes;
        public readonly Q64.Random Random;
        public readonly PowerUpGroup PowerUpGroup;
        public readonly PoolManager PowerUpPools;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public PowerUpGroupStatePayload(PowerUpManagerComponent powerUpSM, EntityProcess<Sim, SimCreationPayload> entityProcess, RequirementValidator<Sim> requirementValidator, PowerUpGlobalAttributes powerUpGlobalAttributes, Q64.Random random, PowerUpGroup powerUpGroup, PoolManager powerUpStatePools)
        {
            PowerUpManagerComponent = powerUpSM;
            EntityProcess = entityProcess;
            RequirementValidator = requirementValidator;
            PowerUpGlobalAttributes = powerUpGlobalAttributes;
            Random = random;
            PowerUpGroup = powerUpGroup;
            PowerUpPools = powerUpStatePools;
        }

        /// <summary>
        /// The payload for one of the group's instances.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public PowerUpInstanceStatePayload GetInstancePayload(PowerUpInstance instance)
        {
            // Copies every group-level field into an instance payload and adds the instance; the
            // pools become the instance payload's PowerUpStatePools.
            return new PowerUpInstanceStatePayload(PowerUpManagerComponent, EntityProcess, RequirementValidator, PowerUpGlobalAttributes, Random, PowerUpGroup, instance, PowerUpPools);
        }
    }

    public struct PowerUpGroupStateTickResult
    {
        /// <summary>
        /// Null when the state stays as it is, which is what the idle and active states return in
        /// that case.
        /// </summary>
        public BasePowerUpGroupState NextState;
        /// <summary>
        /// The part of the tick not used up by the state; the idle and active states set it to the
        /// overshoot past their time limit.
        /// </summary>
        public Q64.Real RemainingDeltaTime;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public PowerUpGroupStateTickResult(BasePowerUpGroupState nextState, Q64.Real  remainingDeltaTime)
        {
            NextState = nextState;
            RemainingDeltaTime = remainingDeltaTime;
        }
    }

    public abstract class BasePowerUpGroupState : IReleasable
    {
        #region BasePowerUpState

        public abstract PowerUpGroupStateTickResult OnTickState(Q64.Real deltaTime, PowerUpGroupStatePayload payload);
        public abstract void OnEnter(PowerUpGroupStatePayload payload);
        public abstract void OnExit(PowerUpGroupStatePayload payload);
        public abstract int GetChecksum();

        #endregion

        #region IReleasable

        public abstract void Release();

        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Enter(PowerUpGroupStatePayload payload)
        {
            // Zeroed before OnEnter, so an entered state always measures its time from this call.
            payload.PowerUpGroup.TimeSpendInState = Q64.Real.Zero;
            OnEnter(payload);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public PowerUpGroupStateTickResult TickState(Q64.Real deltaTime, PowerUpGroupStatePayload payload)
        {
            // Added before OnTickState, so the hook's time checks include the current frame.
            payload.PowerUpGroup.TimeSpendInState += deltaTime;
            return OnTickState(deltaTime,  payload);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Exit(PowerUpGroupStatePayload payload)
        {
            // Unlike the instance state's Exit, this leaves the group's time in state untouched;
            // the next Enter zeroes it.
            OnExit(payload);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ChangeState(PowerUpGroup group, BasePowerUpGroupState newState, PowerUpGroupStatePayload payload)
        {
            // Actions
            BasePowerUpGroupState exitState = group.CurrentState;
            BasePowerUpGroupState enterState = newState;
            
            // A group with no current state simply enters the new one.
            if (!ReferenceEquals(exitState, null))
            {
                exitState.Exit(payload);
            }

            // A null new state leaves the group with no state after the old one exits.
            if (!ReferenceEquals(enterState, null))
            {
                enterState.Enter(payload);
            }

            // Assigned last, so during Exit and Enter the group's CurrentState is still the old
            // state.
            group.CurrentState = enterState;
        }
    }
}
