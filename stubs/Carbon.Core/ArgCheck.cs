// Stands in for the absent engine: argument checks that throw on a bad argument.
using System;

namespace Carbon.Core
{
    public static class ArgCheck
    {
        public static void IsNotNull(object value, string name)
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }
        }

        public static void IsInRange(Numerics.Q64.Real value, Numerics.Q64.Real min, Numerics.Q64.Real max, string name)
        {
            if (value < min || value > max)
            {
                throw new ArgumentOutOfRangeException(name);
            }
        }
    }
}
