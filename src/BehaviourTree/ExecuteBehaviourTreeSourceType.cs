/*
 * Names the source of a behaviour tree to execute; None is zero, the default value.
 */
using Lidgren.Network;

using Carbon.Core;
using Carbon.Core.Collections;

using static Carbon.Core.Assertion;

namespace Carbon.Simulation.BehaviourTree
{
    public enum ExecuteBehaviourTreeSourceType
    {
        None = 0,
        GroupMemberAbility = 1
    }
}
