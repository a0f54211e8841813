/*
 * Operations on vitals; Heal is one and Damage two, so their listed order differs from their
 * values.
 */
using Carbon.Core;
using Carbon.Core.Types;
using Carbon.Core.Numerics;
using Carbon.Attributes;
using Carbon.Core.Map.Anchors;

using static Carbon.Core.Assertion;

namespace Carbon.Simulation.Data
{
    public enum VitalsOperator
    {
        None    = 0,
        Damage  = 2,
        Heal    = 1,
    }
}
