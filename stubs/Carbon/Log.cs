// Stands in for the absent engine: the general log that code anywhere under Carbon calls; it writes to the console.
using System;
using Carbon.Core.Logging;

namespace Carbon
{
    public static class Log
    {
        public enum Channel
        {
            Default,
            Game,
            Mission,
            Save,
            Simulation
        }

        public static void Debug(string message) => LogSink.Write("Debug", message);

        public static void Debug(string tag, string format, params object[] args) => LogSink.Write("Debug", tag + ": " + format, args);

        public static void Info(string message) => LogSink.Write("Info", message);

        public static void Info(string tag, string message) => LogSink.Write("Info", tag + ": " + message);

        public static void Full(string message, LogGroups group) => LogSink.Write("Info", message);

        public static void Warning(string message) => LogSink.Write("Warning", message);

        public static void AddWarning(ELogChannel channel, string message) => LogSink.Write("Warning", message);

        public static void Error(string message) => LogSink.Write("Error", message);

        public static void Error(Channel channel, string format, params object[] args) => LogSink.Write("Error", format, args);

        public static void Exception(Exception exception) => LogSink.Write("Error", exception.ToString());

        public static void Exception(Channel channel, string format, params object[] args) => LogSink.Write("Error", format, args);

        public static void HandleException(Exception exception) => LogSink.Write("Error", exception.ToString());

        public static void Assert(bool condition)
        {
            if (!condition)
            {
                LogSink.Write("Assert", "assertion failed");
            }
        }

        public static void FileWriteLine(string format, params object[] args) => LogSink.Write("Info", format, args);

        public static void WriteInfo(LogTag tag, string format, params object[] args) => LogSink.Write("Info", format, args);

        public static void WriteWarning(LogTag tag, string message) => LogSink.Write("Warning", message);

        public static void WriteError(LogTag tag, string message) => LogSink.Write("Error", message);

        public static void WriteError(LogTag tag, string format, params object[] args) => LogSink.Write("Error", format, args);

        public static void WriteToPlayer(string channel, string message) => LogSink.Write("Player", message);

        public static ILogScope CreateMessageScope() => new LogScope();
    }

    public static class Logger
    {
        public static void LogDebug(string format, params object[] args) => LogSink.Write("Debug", format, args);

        public static void LogInfo(string message) => LogSink.Write("Info", message);

        public static void LogError(string message) => LogSink.Write("Error", message);

        public static void LogError(string message, CarbonLogOption option) => LogSink.Write("Error", message);

        public static void LogWithStackTrace(string message) => LogSink.Write("Warning", message + Environment.NewLine + Environment.StackTrace);
    }

    public static class FOWLog
    {
        public static void Trace(LogMask mask, string format, params object[] args) => LogSink.Write("Trace", format, args);

        public static void Debug(LogMask mask, string format, params object[] args) => LogSink.Write("Debug", format, args);

        public static void Error(string format, params object[] args) => LogSink.Write("Error", format, args);
    }

    public enum LogGroups
    {
        Simulation
    }

    public enum LogMask
    {
        FogOfWar
    }

    public enum CarbonLogOption
    {
        Gameplay
    }
}
