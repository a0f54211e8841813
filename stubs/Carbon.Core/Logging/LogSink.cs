// Stands in for the absent engine: where every stand-in log writes, the console's error stream.
using System.Globalization;

namespace Carbon.Core.Logging
{
    internal static class LogSink
    {
        public static void Write(string level, string format, params object[] args)
        {
            string text = args == null || args.Length == 0 ? format : string.Format(CultureInfo.InvariantCulture, format, args);
            System.Console.Error.WriteLine("[" + level + "] " + text);
        }
    }
}
