// Stands in for the absent engine: argument preconditions; a failed one throws like a failed assertion.
namespace Carbon.Core.Utility
{
    public static class Precondition
    {
        public static void Check(bool condition, string message) => Assert.That(condition, message);

        public static void CheckWithArg(bool condition, string format, params object[] args) => Assert.That(condition, format, args);
    }
}
