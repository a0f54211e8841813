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
    }
}
