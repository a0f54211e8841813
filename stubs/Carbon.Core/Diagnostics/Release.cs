// Stands in for the absent engine: the checks it keeps in release builds. A failed Assert or Ensure throws like
// Assert; a failed Footnote is only written to the log.
namespace Carbon.Core.Diagnostics
{
    public static class Release
    {
        public static void Assert(bool condition) => Carbon.Core.Assert.That(condition, "Release assertion failed.");

        public static void Ensure(bool condition) => Carbon.Core.Assert.That(condition, "Release check failed.");

        public static void Footnote(bool condition)
        {
            if (!condition)
            {
                Carbon.Log.Warning("Release footnote failed.");
            }
        }
    }
}
