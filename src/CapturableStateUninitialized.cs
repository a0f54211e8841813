/*
 * Capturable state with a single shared Instance from its singleton base, whose enter and exit
 * hooks are empty and whose tick yields zero.
 */
namespace Carbon.Simulation
{
    using System.Runtime.CompilerServices;
    using Carbon.Core;
    using Carbon.Core.Entities;
    using Q64 = Carbon.Core.Numerics.Q64;

    public sealed class CapturableStateUninitialized : SingletonCapturableStateBase<CapturableStateUninitialized>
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
            // The same zero comes back on every tick, for any entity and payload.
            return Q64.Real.Zero;
        }
    }
}
