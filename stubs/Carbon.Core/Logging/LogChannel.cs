// Stands in for the absent engine: a logger by channel, and the tags, channels and scopes that log calls name.
using System;
using System.Text;

namespace Carbon.Core.Logging
{
    public static class L
    {
        public static void Assert(bool condition)
        {
            if (!condition)
            {
                LogSink.Write("Assert", "assertion failed");
            }
        }
    }

    public static class LogChannel
    {
        public static ChannelLogger Logger { get; } = new ChannelLogger();
    }

    public sealed class ChannelLogger
    {
        public void Info(string format, params object[] args) => LogSink.Write("Info", format, args);

        public void Warn(string format, params object[] args) => LogSink.Write("Warning", format, args);

        public void WarningIf(string message) => LogSink.Write("Warning", message);

        public void Error(string format, params object[] args) => LogSink.Write("Error", format, args);

        public void Error(string message, Exception exception) => LogSink.Write("Error", message + ": " + exception);

        public void Assert(bool condition, string format, params object[] args)
        {
            if (!condition)
            {
                LogSink.Write("Assert", format, args);
            }
        }
    }

    public static class CastLog
    {
        public static void Warn(string format, params object[] args) => LogSink.Write("Warning", format, args);
    }

    public enum LogTag
    {
        Lua,
        Sim
    }

    public enum ELogChannel
    {
        Game
    }

    public interface ILogScope : IDisposable
    {
        void Add(string line);
    }

    internal sealed class LogScope : ILogScope
    {
        private readonly StringBuilder mLines = new StringBuilder();

        public void Add(string line) => mLines.AppendLine(line);

        public void Dispose() => LogSink.Write("Info", mLines.ToString());
    }
}
