// Stands in for the absent engine: assertion helpers, engine exceptions and a console toggle.
using System;

namespace Carbon.Core
{
    public static class Assertion
    {
        public static T InvalidSwitchDefaultCase<T>(object value)
        {
            throw new CarbonException($"Unhandled switch case: {value}");
        }

        // Null is allowed; a managed reference cannot dangle, so no other check is left.
        public static void AssertReference<T>(T reference) where T : class
        {
        }
    }

    public class CarbonException : Exception
    {
        public CarbonException(string message) : base(message)
        {
        }

        public CarbonException(string format, params object[] args) : base(string.Format(format, args))
        {
        }

        public static CarbonException Nullity(string name) => new CarbonException($"'{name}' must not be null.");
    }

    // The simulation can no longer stay consistent with its peers; it stops.
    public class ConsistencyException : CarbonException
    {
        public ConsistencyException(string message) : base(message)
        {
        }
    }

    public class IllegalStateException : Exception
    {
        public IllegalStateException(string message) : base(message)
        {
        }
    }

    public class ConfigBoolVar
    {
    }
}
