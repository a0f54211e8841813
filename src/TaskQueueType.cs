using Carbon.Core;
using Carbon.Core.Types;
using Carbon.Core.Numerics;

using static Carbon.Core.Assertion;

namespace Carbon.Simulation
{
    /// <summary>
    /// Count is not a queue; it is the number of queue types and can size arrays indexed by this
    /// enum. Add new queues before it.
    /// </summary>
    public enum TaskQueueType
    {
        Default = 0,
        Blocking,
        // The ways a queue takes tasks: added behind, put in front, or in place of its tasks.
        Add,
        Prepend,
        Replace,
        // The queue of the AI's army experiments: the last of a task board's queues.
        ExperimentalArmy = GameConstants.TASK_BOARD_QUEUE_CAPACITY - 1,
        Count
    }
}
