// Stands in for the absent engine: debug-only assertion that throws when its condition is false.
using System;
using System.Diagnostics;

namespace Carbon.Core.Utility.Debugging
{
    public static class EARAssert
    {
        [Conditional("DEBUG")]
        public static void Condition(string message, bool condition)
        {
            if (!condition)
            {
                throw new InvalidOperationException(message);
            }
        }
    }
}
