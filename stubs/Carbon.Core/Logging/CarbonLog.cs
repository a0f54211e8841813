// Stands in for the absent engine: the core's logs by name (CarbonLog, The.Logger, LogWriter, FixedDebug); they write to the console.
using Carbon.Core.Logging;

namespace Carbon.Core
{
    public static class CarbonLog
    {
        public static void LogError(string message, CarbonLogChannels channel) => LogSink.Write("Error", message);

        public static void Assert(bool condition)
        {
            if (!condition)
            {
                LogSink.Write("Assert", "assertion failed");
            }
        }
    }

    public enum CarbonLogChannels
    {
        Sim
    }

    public static class The
    {
        public static ChannelLogger Logger => LogChannel.Logger;
    }

    public static class LogWriter
    {
        public static LogStream Game { get; } = new LogStream("Game");

        public static LogStream Simulation { get; } = new LogStream("Simulation");
    }

    public sealed class LogStream
    {
        private readonly string mName;
        private LogStream mError;

        public LogStream(string name)
        {
            mName = name;
        }

        public LogStream Error => mError ??= new LogStream(mName + " Error");

        public void Write(string message) => LogSink.Write(mName, message);
    }

    public static class FixedDebug
    {
        public static void Log<TEntity>(object entity, string message) => LogSink.Write("Debug", entity + ": " + message);
    }
}
