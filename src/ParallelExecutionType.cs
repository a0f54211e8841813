/*
 * Whether parallel actions succeed when any one finishes or only when all do.
 */
namespace Carbon.Simulation
{
    public enum ParallelExecutionType
    {
        SucceedOnAnyActionComplete = 0,
        SucceedOnAllActionsComplete = 1
    }
}
