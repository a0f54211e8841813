// Stands in for the absent engine: the hooks a simulation reports its frames through to the host's profiler; they report nothing.
namespace Carbon.Core.Utility.Profiler
{
    public sealed class ProfilerHooks
    {
        public ProfilerHooks(object profiler) { }
    }
}
