// Stands in for the absent engine: design-by-contract checks; a broken one throws like a failed assertion.
namespace Carbon.Core
{
    public static class Contract
    {
        public static void Ensure(bool condition) => Core.Assert.That(condition, "Contract broken.");
        public static void Assert(bool condition) => Core.Assert.That(condition, "Contract broken.");
    }
}
