// Stands in for the absent engine: the core module of a simulation type (its log and the host's file
// system) and the log a simulation type's code reports errors to; the logs write to the console.
using System;
using Carbon.Core.Logging;

namespace Carbon.Core
{
    public enum LogSeverity
    {
        Debug,
        Info,
        Warning,
        Error
    }

    public sealed class ModuleCore<T>
    {
        public static ModuleCore<T> Instance { get; } = new ModuleCore<T>();

        public CoreLog Log { get; } = new CoreLog();

        public FileSystem FileSystem { get; } = new FileSystem();
    }

    public sealed class CoreLog
    {
        public void Log(LogSeverity severity, string message) => LogSink.Write(severity.ToString(), message);

        public void Log(string source, LogSeverity severity, string message) => LogSink.Write(severity.ToString(), "{0}: {1}", source, message);
    }

    public static class Log<T>
    {
        public static void LogError(string message) => LogSink.Write("Error", message);
    }

    // The engine's keeper of what a player's machine persists between sessions; its name tags the log.
    public sealed class PersistenceAuthority
    {
    }
}
