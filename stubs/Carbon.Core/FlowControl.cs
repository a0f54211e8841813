// Stands in for the absent engine: loop and failure helpers of the engine's flow-control utilities.
using System;

namespace Carbon.Core
{
    public static class FlowControl
    {
        // Calls body for each index from first to last inclusive, in order, until it returns false.
        public static void For(int first, int last, Func<int, bool> body)
        {
            for (int i = first; i <= last; ++i)
            {
                if (!body(i))
                {
                    return;
                }
            }
        }
    }

    public static class DebugFlowControl
    {
        // A state the code never expects: fails with the formatted message.
        public static void Throw(string format, params object[] args)
        {
            throw new InvalidOperationException(string.Format(format, args));
        }
    }
}
