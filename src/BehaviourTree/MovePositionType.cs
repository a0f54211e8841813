/*
 * Kinds of move position: group, offset, ability or repulsor, with Group as zero and so the
 * default.
 */
using Lidgren.Network;

using Carbon.Core;
using Carbon.Core.Collections;

using static Carbon.Core.Assertion;

namespace Carbon.Simulation.BehaviourTree
{
    public enum MovePositionType
    {
        Group,
        Offset,
        Ability,
        Repulsor,
    }
}
