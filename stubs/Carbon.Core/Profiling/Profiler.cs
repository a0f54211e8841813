// Stands in for the absent engine: named profiler markers and samples; they record nothing.
using System;

namespace Carbon.Core.Profiling
{
    public static class Profiler
    {
        public static ProfilerMarker Marker(string name) => default;
    }

    public static class CarbonProfiler
    {
        public static void BeginSample(string name) { }

        public static void EndSample() { }
    }

    public readonly struct ProfilerMarker : IDisposable
    {
        public void Dispose() { }
    }
}
