// Stands in for the absent engine: error reports with a code. A recoverable error is written to the log
// and the caller goes on; an unrecoverable one throws.
using Carbon.Core.Logging;

namespace Carbon.Core.Exceptions
{
    public enum CarbonErrorCodes
    {
        InvalidHandlerAccess,
        ObjectPoolExhausted
    }

    public static class Errors
    {
        public static void Recoverable<TCode>(TCode code, string message) where TCode : struct, System.Enum
        {
            LogSink.Write("Error", "{0}: {1}", code, message);
        }

        public static void Unrecoverable<TCode>(TCode code, string message) where TCode : struct, System.Enum
        {
            throw new CarbonException(code + ": " + message);
        }
    }
}
