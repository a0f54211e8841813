/*
 * Outcomes a behaviour tree node can report; Failure is zero, so a default value reads as failure.
 */
using Lidgren.Network;

using Carbon.Core;
using Carbon.Core.Collections;

using static Carbon.Core.Assertion;

namespace Carbon.Simulation.BehaviourTree
{
    public enum BehaviourTreeNodeResult
    {
        Failure = 0,
        Success,
        Activating,
        Executing
    }
}
