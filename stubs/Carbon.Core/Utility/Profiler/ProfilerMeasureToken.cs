// Stands in for the absent engine: the scope of one profiler sample, closed by Dispose; it measures nothing.
using System;

namespace Carbon.Core.Utility.Profiler
{
    public readonly struct ProfilerMeasureToken : IDisposable
    {
        public ProfilerMeasureToken(object profiler, Enum category) { }

        public void Dispose() { }
    }
}
