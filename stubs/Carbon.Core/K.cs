// Stands in for the absent engine: the short front of its log and assertions; it writes to the log, and a failed
// assertion throws like Assert.
namespace Carbon.Core
{
    public static class K
    {
        public static void LogError(string message) => Carbon.Log.Error(message);

        public static void LogWarning(string message) => Carbon.Log.Warning(message);

        public static void AssertFailMsg(string message) => Assert.Fail(message);
    }
}
