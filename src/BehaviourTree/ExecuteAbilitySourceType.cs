/*
 * Names where an ability to execute comes from, each with an explicit value from 0 to 2.
 */
using Lidgren.Network;

using Carbon.Core;
using Carbon.Core.Collections;

using static Carbon.Core.Assertion;

namespace Carbon.Simulation.BehaviourTree
{
    public enum ExecuteAbilitySourceType
    {
        Ability = 0,
        Task = 1,
        AssignedAbility = 2,
    }
}
