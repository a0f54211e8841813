/*
 * A change of suspension: Suspend at zero or Unsuspend at one.
 */
using Carbon.Core;
using Carbon.Core.Types;
using Carbon.Core.Numerics;

using static Carbon.Core.Assertion;

namespace Carbon.Simulation
{
    public enum SuspensionStateChange
    {
        Suspend = 0,
        Unsuspend = 1
    }
}
