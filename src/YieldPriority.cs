using Carbon.Core;
using Carbon.Core.Types;
using Carbon.Core.Numerics;

using static Carbon.Core.Assertion;

namespace Carbon.Simulation
{
    /// <summary>
    /// Comments give the value of the yield curve Y at given inputs for each mode.
    /// </summary>
    public enum YieldPriority
    {
        Zero = 0,           // Y(0) = 0
        Symmetric,          // Y(0) = 0.5,  Y(0.5) = 0.5,  Y(1) = 0.5
        Infinity            // Y(0) = inf, Y(infinity) = inf
    }
}
