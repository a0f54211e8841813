/*
 * A scene event name, its name when skipped, and its time offset in seconds.
 */
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    public struct NISCustomTrigger
    {
        public string EventName;
        public string SkippedEventName;
        public Real DeltaTimeSeconds;
    }
}
