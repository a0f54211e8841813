using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// Base of the simulation's processors: each one runs once per tick over the Sim entity process,
    /// timed under its profiler category. Processors that give no category are timed under Other.
    /// </summary>
    public abstract class SimProcessorBase : ProfileableProcessorBase<Sim, SimCreationPayload>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected SimProcessorBase()
            : base(SimProfilerCategory.Other, nameof(SimProcessorBase))
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected SimProcessorBase(SimProfilerCategory category, string name)
            : base(category, name)
        {
        }
    }
}
