/*
 * A harvest state that does nothing. It is shared as one lazily built instance, it accepts entry,
 * and each tick returns true without touching the payload.
 */
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public sealed class IdleHarvestState : HarvestStateBase
    {
        private static IdleHarvestState sInstance;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IdleHarvestState Create()
        {
            // The instance is built on the first call and returned on every later one. There is no
            // locking around this check.
            if (sInstance == null)
            {
                sInstance = new IdleHarvestState();
            }
            return sInstance;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private IdleHarvestState() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Enter(HarvestStatePayload payload)
        {
            // Entry always succeeds, and Exit has no state to undo.
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Exit(HarvestStatePayload payload)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool OnTickState(HarvestStatePayload payload)
        {
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Type GetType()
        {
            return typeof(IdleHarvestState);
        }
    }
}
