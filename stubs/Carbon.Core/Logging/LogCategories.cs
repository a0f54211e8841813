// Stands in for the absent engine: the category log and the abort that code imports statically
// (using static Carbon.Core.Log.LogCategories); they write to the console, debug messages left out.
using Carbon.Core.Logging;

namespace Carbon.Core.Log
{
    public static class LogCategories
    {
        public enum LogFilter
        {
            Debug,
            Info,
            Warning,
            Error
        }

        public static void LogCategory(LogFilter filter, string category, string message)
        {
            if (filter != LogFilter.Debug)
            {
                LogSink.Write(filter.ToString(), category + ": " + message);
            }
        }

        // A rule the caller expects to hold, and a consistency rule: a broken one is reported as
        // an error and the caller goes on.
        public static void Assert(bool condition, string message)
        {
            if (!condition)
            {
                LogSink.Write("Assert", "{0}", message);
            }
        }

        public static void ConsistencyCheck(bool condition, string message)
        {
            if (!condition)
            {
                LogSink.Write("Consistency", "{0}", message);
            }
        }

        // A broken rule the code goes on past (the caller returns): it is reported as an error.
        public static void Abort(string format, params object[] args)
        {
            LogSink.Write("Abort", format, args);
        }
    }
}
