/*
 * Capturable state used through the single shared Instance from SingletonCapturableStateBase;
 * entering and leaving it do nothing, and each tick yields zero.
 */
namespace Carbon.Simulation
{
    using System.Runtime.CompilerServices;
    using Carbon.Core;
    using Carbon.Core.Entities;
    using Q64 = Carbon.Core.Numerics.Q64;

    public sealed class CapturableStateCaptured : SingletonCapturableStateBase<CapturableStateCaptured>
    {

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEnter
        (
            Entity<Sim> capturableEntity,
            CapturableStatePayload payload
        )
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnExit
        (
            Entity<Sim> capturableEntity,
            CapturableStatePayload payload
        )
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override Q64.Real OnTickState
        (
            Entity<Sim> capturableEntity,
            CapturableStatePayload payload
        )
        {
            // Zero on every tick regardless of the entity or payload, since this state keeps
            // nothing.
            return Q64.Real.Zero;
        }
    }
}
