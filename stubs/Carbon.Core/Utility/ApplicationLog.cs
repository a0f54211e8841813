// Stands in for the absent engine: the application's log of caught exceptions; it writes to the console.
using System;
using Carbon.Core.Logging;

namespace Carbon.Core.Utility
{
    public static class ApplicationLog
    {
        public static void Exception(Exception exception) => LogSink.Write("Error", exception.ToString());
    }
}
