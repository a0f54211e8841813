// Stands in for the absent engine: trace messages for the host's log; the simulation never reads them.
namespace Carbon.Core.Tracing
{
    public static class Trace
    {
        public static void Info(string message)
        {
        }
    }
}
