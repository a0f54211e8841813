// Stands in for the absent engine: a profiling scope around a processor's work; it measures nothing here.
namespace Carbon.Core.Diagnostics
{
    public readonly struct ProfilingTimer : System.IDisposable
    {
        public enum ConditionalScopes
        {
            Always,
            Profile,
        }

        public ProfilingTimer(object reporter, object processor, object game, ConditionalScopes scope)
        {
        }

        public void Dispose()
        {
        }
    }
}
