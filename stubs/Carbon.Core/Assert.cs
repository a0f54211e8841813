// Stands in for the absent engine: assertions; a failed one throws, a failed soft one logs a warning.
using System;

namespace Carbon.Core
{
    public static class Assert
    {
        public static void That(bool condition, string format = null, params object[] args)
        {
            if (!condition)
            {
                throw new CarbonException(format == null ? "Assertion failed." : args.Length == 0 ? format : string.Format(format, args));
            }
        }

        public static void True(bool condition, string format = null, params object[] args) => That(condition, format, args);

        public static void False(bool condition, string format = null, params object[] args) => That(!condition, format, args);

        public static void Fatal(bool condition, string format = null, params object[] args) => That(condition, format, args);

        public static void Local(bool condition, string format = null, params object[] args) => That(condition, format, args);

        public static void DebugOnly(bool condition, string format = null, params object[] args) => That(condition, format, args);

        public static void AreEqual<T>(T expected, T actual) => That(Equals(expected, actual), "Expected {0}, got {1}.", expected, actual);

        public static void Fail(string message) => That(false, message);

        public static void Bail(string message) => That(false, message);

        public static void AreEqual<T>(T expected, T actual, string message) => That(Equals(expected, actual), message);

        public static void Implies(bool premise, bool conclusion, string message) => That(!premise || conclusion, message);

        public static void SoftAssert(bool condition, string message)
        {
            if (!condition)
            {
                Carbon.Log.Warning(message);
            }
        }

        public static void NotNull(object value, string format = null, params object[] args) => That(value != null, format ?? "Value is null.", args);

        public static void AreNotEqual<T>(T notExpected, T actual) => That(!Equals(notExpected, actual), "Did not expect {0}.", actual);

        public static void Implies(bool premise, bool conclusion, string format = null, params object[] args) => That(!premise || conclusion, format, args);
    }

    // Assertions of the simulation thread; one check with Assert.
    public static class ST_Assert
    {
        public static void False(bool condition) => Assert.False(condition);
    }
}
