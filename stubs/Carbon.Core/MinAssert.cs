// Stands in for the absent engine: cheap asserts kept in every build.
namespace Carbon.Core
{
    public static class MinAssert
    {
        public static void Reference(object value, string name = null)
        {
            if (value == null)
            {
                throw CarbonException.Nullity(name ?? "reference");
            }
        }
    }
}
