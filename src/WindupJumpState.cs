/*
 * A pooled jump state that only waits out a windup time. Setup stores the time, Enter starts the
 * countdown, OnTickState keeps the state, and release zeroes the stored time. The checksum covers
 * the windup time alone.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pooling;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    [PooledType]
    public sealed class WindupJumpState : PooledJumpStateBase
    {
        Real mWindupTime;

        [MethodImpl(MethodImplOptions.NoInlining)]
        [System.Obsolete("Parameterless constructor required for pooling; not intended for use from code.")]
        public WindupJumpState()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Setup(Real windupTime)
        {
            mWindupTime = windupTime;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnRelease()
        {
            mWindupTime = Real.Zero;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override System.Type GetType()
        {
            return typeof(WindupJumpState);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Enter(Entity<Sim> entity, JumpStatePayload payload)
        {
            // A windup of 1 with ticks of 0.25 leaves 0.75, 0.5, 0.25, then 0. At 0 the phase is
            // over, no time passes on and the tick's processing is no longer broken.
            InitTimeRemaining(mWindupTime, mWindupTime, payload);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Exit(Entity<Sim> entity, JumpStatePayload payload)
        {
            // The call is kept only in builds with DEBUG defined and its body is empty, so
            // TimeRemaining keeps its last value.
            ResetTimeInitialized(payload);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override JumpStateBase OnTickState(Entity<Sim> entity, JumpStatePayload payload)
        {
            return this;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override int OnGetChecksum()
        {
            int checksum = 0;
            checksum = ChecksumBuilder.GetChecksum(mWindupTime, checksum);
            return checksum;
        }
    }
}
