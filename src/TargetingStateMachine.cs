/*
 * A pooled component carrying an entity's targeting state machine: its attributes, the state it is
 * in, an optional override for the idle state, and the candidates last set.
 */
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public sealed class TargetingStateMachine : PooledComponentBase<Sim, TargetingStateMachine>
    {
        public Data.TargetingAttributes Attributes;
        public TargetingStateBase OverriddenIdleTargetingState;

        public TargetingStateBase CurrentState;

        public TargetCandidates Candidates;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TargetingStateMachine Reserve(Data.TargetingAttributes attributes)
        {
            var tsm = Reserve();

            tsm.Attributes = attributes;

            return tsm;
        }

        /// <summary>
        /// Every field goes back to its default, so a reused component starts with no state and no
        /// candidates.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            // Reset the state of the component

            Attributes = default;
            OverriddenIdleTargetingState = default;
            CurrentState = default;

            Candidates = default;
        }
    }
}
