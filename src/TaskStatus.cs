/*
 * Task lifecycle: Pending at zero, then Assigned, then Completed.
 */
using Carbon.Core;
using Carbon.Core.Types;
using Carbon.Core.Numerics;

using static Carbon.Core.Assertion;

namespace Carbon.Simulation
{
    public enum TaskStatus
    {
        Pending = 0,
        Assigned,
        Completed
    }
}
