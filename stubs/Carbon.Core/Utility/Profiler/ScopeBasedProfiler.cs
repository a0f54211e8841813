// Stands in for the absent engine: a profiler of samples by category; it records nothing that the simulation reads.
using System;

namespace Carbon.Core.Utility.Profiler
{
    public class ScopeBasedProfiler<TCategory> where TCategory : struct, Enum
    {
        public ProfilerMeasureToken Scope(TCategory category) => new ProfilerMeasureToken(this, category);

        public ProfilerMeasureToken StartSample(TCategory category, string sampleName) => new ProfilerMeasureToken(this, category);

        public ProfilerMeasureToken CookedCPUScope<TStage>(TCategory category, TStage stage) => new ProfilerMeasureToken(this, category);

        public void CookedCPUBegin<TStage>(TCategory category, TStage stage) { }

        public void CookedCPUEnd<TStage>(TCategory category, TStage stage) { }

        public void BeginSample(TCategory category, string sampleName) { }

        public void EndSample(TCategory category, string sampleName) { }

        public void Start(TCategory category) { }

        public void Stop(TCategory category) { }

        public void SetPatch(TCategory category, float value) { }

        public void Log<TValue>(Name label, TValue value) { }
    }
}
