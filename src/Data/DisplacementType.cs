/*
 * Direction of a displacement: push, which is zero, or pull.
 */
using Lidgren.Network;

using Carbon.Core;
using Carbon.Core.Collections;

using static Carbon.Core.Assertion;

namespace Carbon.Simulation.Data
{
    public enum DisplacementType
    {
        Push = 0,
        Pull = 1
    }
}
