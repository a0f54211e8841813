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
            // Manager timers and the mandatory tracker are reset at the start of each idle phase.
            payload.PowerUpManagerComponent.ResetTimers();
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


            if (Q64.Real.OpGreaterThanOrEqual(group.TimeSpendInState, attrs.IdleTimeRange.Max))
            {
                nextState = ActivePowerUpGroupState.Instance;
                // The overshoot past the idle maximum is carried into the active state. For
                // example, an idle maximum of 5 and 5.3 spent gives 0.3 remaining.
                remainingDeltaTime = group.TimeSpendInState - attrs.IdleTimeRange.Max;
                BasePowerUpGroupState.ChangeState(payload.PowerUpGroup, ActivePowerUpGroupState.Instance, payload);
            }

            return new PowerUpGroupStateTickResult(nextState, remainingDeltaTime);
        }

        #endregion

    }
}
