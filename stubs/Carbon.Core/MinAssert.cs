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

        // The value must lie within [minimum, maximum]; the message is formatted with the arguments.
        public static void Int(int value, int minimum, int maximum, string format, params object[] args)
        {
            if (value < minimum || value > maximum)
            {
                throw new CarbonException(string.Format(format, args));
            }
        }

        // The condition must hold and the value must be at least the minimum.
        public static void Int(bool condition, int value, int minimum, string format, params object[] args)
        {
            if (!condition || value < minimum)
            {
                throw new CarbonException(string.Format(format, args));
            }
        }
    }
}
