using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Carbon.Core.Utility.Profiler;

namespace Carbon.Simulation
{
    /// <summary>
    /// Immutable bundle passed to each targeting state call, carrying the state machine and the
    /// profiler.
    /// </summary>
    public struct TargetingStateMachinePayload
    {
        public readonly TargetingStateMachine TargetingSM;
        public readonly ScopeBasedProfiler<SimProfilerCategory> Profiler;
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public TargetingStateMachinePayload(TargetingStateMachine targetingSM, ScopeBasedProfiler<SimProfilerCategory> profiler)
        {
            this.TargetingSM = targetingSM;
            this.Profiler = profiler;
        }
    }
}
