/*
 * Waits out a group's idle phase. On entering, it resets the manager's timers and clears the
 * group's MandatoryTracker. Each tick, it moves the group to the active state once the time spent
 * reaches the manager's time until countdown. The active state is both entered through ChangeState
 * and returned as the next state, with the overshoot as leftover time.
 */
using Q64 = Carbon.Core.Numerics.Q64;
using Carbon.Core.Numerics;
using Carbon.Core.Pooling;
using Carbon.Simulation.Data;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    [PooledType]
    public sealed class IdlePowerUpGroupState : PowerUpGroupStateBase<IdlePowerUpGroupState>, IReleasable
    {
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
            payload.PowerUpManagerComponent.ResetTimers();
            // Cleared on every entry, so each idle phase starts with an empty MandatoryTracker.
            payload.PowerUpGroup.MandatoryTracker.Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnExit(PowerUpGroupStatePayload payload)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override PowerUpGroupStateTickResult OnTickState(Q64.Real deltaTime, PowerUpGroupStatePayload payload)
        {
            PowerUpGroup group = payload.PowerUpGroup;
            PowerUpManagerAttributes attrs = payload.PowerUpManagerComponent.Attributes;

            Q64.Real remainingDeltaTime = deltaTime;
            BasePowerUpGroupState nextState = null;


            // The idle phase lasts the time until the countdown, as the manager has it now.
            Q64.Real idleTime = payload.PowerUpManagerComponent.TimeUntilCountdown;
            if (Q64.Real.OpGreaterThanOrEqual(group.TimeSpendInState, idleTime))
            {
                nextState = ActivePowerUpGroupState.Instance;
                // The overshoot past the idle time is carried into the active state. For
                // example, an idle time of 5 and 5.3 spent gives 0.3 remaining.
                remainingDeltaTime = group.TimeSpendInState - idleTime;
                // Called after the overshoot is taken, because entering the active state zeroes
                // TimeSpendInState.
                BasePowerUpGroupState.ChangeState(payload.PowerUpGroup, ActivePowerUpGroupState.Instance, payload);
            }

            return new PowerUpGroupStateTickResult(nextState, remainingDeltaTime);
        }

        #endregion

    }
}
