/*
 * A bundle passed to each targeting state call: the state machine being run, the profiler used for
 * timing, and, optionally, the entity system to search.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Utility.Profiler;

namespace Carbon.Simulation
{
    public struct TargetingStateMachinePayload
    {
        public readonly TargetingStateMachine TargetingSM;
        public readonly ScopeBasedProfiler<SimProfilerCategory> Profiler;

        /// <summary>
        /// The entities a state that searches for targets looks through; none outside the
        /// targeting processor's tick.
        /// </summary>
        public readonly EntitySystem<Sim> Entities;
        
        /// <summary>
        /// Chains to the full constructor with a null entity system, so Entities is null on a
        /// payload made this way.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public TargetingStateMachinePayload(TargetingStateMachine targetingSM, ScopeBasedProfiler<SimProfilerCategory> profiler)
            : this(targetingSM, profiler, null)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TargetingStateMachinePayload(TargetingStateMachine targetingSM, ScopeBasedProfiler<SimProfilerCategory> profiler, EntitySystem<Sim> entities)
        {
            this.TargetingSM = targetingSM;
            this.Profiler = profiler;
            this.Entities = entities;
        }
    }
}
