/*
 * Capturable state reached through its one shared Instance; its enter and exit hooks do nothing,
 * and its tick always yields zero.
 */
namespace Carbon.Simulation
{
    using System.Runtime.CompilerServices;
    using Carbon.Core;
    using Carbon.Core.Entities;
    using Q64 = Carbon.Core.Numerics.Q64;

    public sealed class CapturableStateInactive : SingletonCapturableStateBase<CapturableStateInactive>
    {
        public static readonly Q64.Real kProgressOnDeactivation = new Q64.Real(0, 0);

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
            // Returns zero whatever the entity or payload, as the state holds no data of its own.
            return Q64.Real.Zero;
        }
    }
}
