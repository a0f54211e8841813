/*
 * One shared instance per jump state type serves every jumping entity, so it keeps nothing per
 * entity. Entering and leaving do nothing, its checksum is zero and its time never advances.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public abstract class SingletonJumpStateBase<TJumpState> : JumpStateBase where TJumpState : SingletonJumpStateBase<TJumpState>, new()
    {
        public static readonly TJumpState Instance = new TJumpState();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public sealed override void Enter(Entity<Sim> entity, JumpStatePayload payload)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public sealed override void Exit(Entity<Sim> entity, JumpStatePayload payload)
        {
        }

        /// <summary>
        /// With no countdown, HandlePastJumpStateDuration never runs here. The flag TickState sets
        /// to break the tick's processing therefore stays set.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected sealed override void AdvanceStateTime(JumpStatePayload payload, Real processorTimeRemaining)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public sealed override System.Type GetType()
        {
            return typeof(TJumpState);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected sealed override int OnGetChecksum()
        {
            return 0;
        }
    }
}
