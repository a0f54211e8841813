/*
 * Enumerations for AI code: the state of an ability run, a three-way status filter, and the role a
 * group plays.
 */
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    public enum AIAbilityExecutionStatus
    {
        Started,
        Success,
        Failure
    }

    public enum AIGroupStatusState
    {
        Either,
        True,
        False
    }

    public enum AIGroupType
    {
        Attack,
        Defense,
        ReturnToBase,
        Worker,
        Production,
        None
    }
}
