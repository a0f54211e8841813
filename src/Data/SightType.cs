/*
 * Sight for ground or air; Ground is zero.
 */
using Lidgren.Network;

using Carbon.Core;
using Carbon.Core.Collections;

using static Carbon.Core.Assertion;

namespace Carbon.Simulation.Data
{
    public enum SightType
    {
        Ground = 0,
        Air = 1,
    }
}
