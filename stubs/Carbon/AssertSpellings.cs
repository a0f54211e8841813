// Stands in for the absent engine: other spellings of the assertions (ASSERT, Verify, AssertFatal); each forwards to Assert.
using Carbon.Core;

namespace Carbon
{
    public static class ASSERT
    {
        public static void IsTrue(bool condition, string format = null, params object[] args) => Assert.That(condition, format, args);

        public static void IsNotNull(object value, string format = null, params object[] args) => Assert.NotNull(value, format, args);

        public static void AlwaysAssert(string message) => Assert.Fail(message);

        // Guards code meant to run only inside the simulation; the stand-in has no other host.
        public static void IsEmulator()
        {
        }
    }

    public static class Verify
    {
        public static void True(bool condition, string format = null, params object[] args) => Assert.That(condition, format, args);

        public static void False(bool condition, string format = null, params object[] args) => Assert.That(!condition, format, args);

        public static void AreEqual<T>(T expected, T actual, string message) => Assert.That(object.Equals(expected, actual), message);

        public static void AreNotEqual<T>(T notExpected, T actual, string message) => Assert.That(!object.Equals(notExpected, actual), message);
    }

    public static class AssertFatal
    {
        public static void True(bool condition, string format = null, params object[] args) => Assert.That(condition, format, args);

        public static void NotNull(object value, string format = null, params object[] args) => Assert.NotNull(value, format, args);

        public static void Equals<T>(T expected, T actual, string message) => Assert.That(object.Equals(expected, actual), message);
    }
}
