/*
 * A power-up group state that closes, on entry, every instance still in the open state, and on its
 * first tick moves the group to the idle state. OnEnter walks the group's instances and switches
 * each open one to the closed instance state, using that instance's own payload. OnTickState then
 * changes the group to IdlePowerUpGroupState and returns that state with the delta time unchanged,
 * so the group stays in this state for at most one tick.
 */
using Q64 = Carbon.Core.Numerics.Q64;
using Carbon.Core.Pooling;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// The end of a group's activation: the power-ups still standing open close, and the group
    /// goes idle until its next activation.
    /// </summary>
    [PooledType]
    public sealed class ClosedPowerUpGroupState : PowerUpGroupStateBase<ClosedPowerUpGroupState>, IReleasable
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Release()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnEnter(PowerUpGroupStatePayload payload)
        {
            PowerUpGroup group = payload.PowerUpGroup;
            for (int i = 0; i < group.InstanceCollection.Count; ++i)
            {
                PowerUpInstance instance = group.InstanceCollection[i];
                // Instances in any other state are left untouched, so instances that are already
                // closed are not switched again.
                if (instance.Version.CurrentState is OpenPowerUpInstanceState)
                {
                    BasePowerUpInstanceState.ChangeState(instance, ClosedPowerUpInstanceState.Instance, payload.GetInstancePayload(instance));
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnExit(PowerUpGroupStatePayload payload)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override PowerUpGroupStateTickResult OnTickState(Q64.Real deltaTime, PowerUpGroupStatePayload payload)
        {
            // The group changes state before the result is built. The returned state and the
            // group's new state are both IdlePowerUpGroupState.Instance.
            BasePowerUpGroupState.ChangeState(payload.PowerUpGroup, IdlePowerUpGroupState.Instance, payload);
            return new PowerUpGroupStateTickResult(IdlePowerUpGroupState.Instance, deltaTime);
        }
    }
}
