using Carbon.Core.Pooling;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;
using Carbon.Core.Entities;
using System.Runtime.CompilerServices;
using System;

namespace Carbon.Simulation
{
    [PooledType]
    public sealed partial class CooldownAbilityState : AbilityStateBase, IReleasable
    {
        /// <summary>
        /// Cooldown length given to Setup; Enter copies it into both Duration and TimeRemaining.
        /// </summary>
        private Real mCooldownTime;

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Obsolete("Parameterless constructor required for pooling; not intended for use from code.")]
        public CooldownAbilityState()
        {
        }

        /// <summary>
        /// Must be called after reserving from the pool and before Enter, since Enter reads the
        /// stored cooldown.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Setup(Real cooldownTime)
        {
            mCooldownTime = cooldownTime;
        }

        //
        // IReleasable
        //

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IReleasable.Release()
        {
            // Release checks only that this pooled object is not the shared idle singleton, which
            // must never go back to a pool.
            Verify.False(ReferenceEquals(this, IdleAbilityState.Instance), "For reasons of sanity, CooldownAbilityState should not be the same object as IdleAbilityState");
        }

        //
        // AbilityStateBase
        //

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override System.Type GetType()
        {
            return typeof(CooldownAbilityState);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override AbilityStateFlags GetStateFlag()
        {
            return AbilityStateFlags.Cooldown;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Enter(Entity<Sim> entity, AbilityStatePayload payload)
        {
            // Duration and starting time are the same value, so a cooldown always starts full.
            InitTimeRemaining(mCooldownTime, mCooldownTime, payload);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Exit(Entity<Sim> entity, AbilityStatePayload payload)
        {
            ResetTimeInitialized(payload);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override AbilityStateBase OnTickState(Entity<Sim> entity, AbilityStatePayload payload, Real deltaTime)
        {
            // Only runs once the base TickState has driven TimeRemaining to zero or below.
            if (TimeRemaining > Real.Zero)
            {
                return this;
            }
            else
            {
                // On cooldown to idle transition, exhaust deltaTime so we don't get additional cooldown for the leftover time.
                payload.Ability.ProcessorTimeRemainingForTick = Real.Zero;

                // The next state depends on whether autocast is active when the cooldown ends.
                return GetPostCooldownState(payload.Ability.AutocastActive);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override int OnGetChecksum()
        {
            int checksumHash = Core.ReflectionTypeHelpers.GetType<CooldownAbilityState>.kFullNameHashCode;
            // Depends on the type hash and the low word of the cooldown only, so two cooldowns
            // that differ only in the high word give the same checksum.
            checksumHash = (261 * checksumHash) * 26699 * mCooldownTime.Lo;

            return checksumHash;
        }

        /// <summary>
        /// Returns the autocast singleton while autocast is active, the idle singleton otherwise;
        /// both are shared, so callers must not release the result.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AbilityStateBase GetPostCooldownState(bool autocast)
        {
            // If autocasting, the ability goes back to looking for its automatic cast.
            if (autocast)
            {
                return AutocastAbilityState.Instance;
            }

            // Otherwise no cooldown but a singleton is more efficient.
            return IdleAbilityState.Instance;
        }
    }
}
