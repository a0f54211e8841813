/*
 * A pooled jump state that only lasts a set recovery time. Setup stores the time, Enter starts the
 * countdown with it, and the base tick counts it down while the state keeps itself. Releasing
 * zeroes the time, and the checksum covers only that time.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pooling;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    [PooledType]
    public sealed class RecoveryJumpState : PooledJumpStateBase
    {
        Real mRecoveryTime;
    
        /// <summary>
        /// The pool makes instances itself. Code takes one through PooledJumpStateBase.Get and
        /// calls Setup before Enter.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [System.Obsolete("Parameterless constructor required for pooling; not intended for use from code.")]
        public RecoveryJumpState()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Setup(Real recoveryTime)
        {
            mRecoveryTime = recoveryTime;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnRelease()
        {
            mRecoveryTime = Real.Zero;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override System.Type GetType()
        {
            return typeof(RecoveryJumpState);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Enter(Entity<Sim> entity, JumpStatePayload payload)
        {
            // Duration and time remaining both start at the full time. With 0.5 and ticks of 0.2,
            // time remaining goes 0.3, 0.1, then -0.1, and the leftover 0.1 passes to the next
            // state in that tick.
            InitTimeRemaining(mRecoveryTime, mRecoveryTime, payload);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Exit(Entity<Sim> entity, JumpStatePayload payload)
        {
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
            checksum = ChecksumBuilder.GetChecksum(mRecoveryTime, checksum);
            return checksum;
        }
    }
}
