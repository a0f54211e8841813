// Stands in for the absent engine: the assertions of its diagnostics; a failed one throws like Assert.
namespace Carbon.Core.Diagnostics
{
    public static class KAssert
    {
        public static void IsNotNull(object value) => Assert.NotNull(value);
    }
}
