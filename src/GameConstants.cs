using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    /// <summary>
    /// Fixed tuning values of the game rules that no data entry carries.
    /// </summary>
    public static class GameConstants
    {
        /// <summary>
        /// Seconds after which a repulsor forgets a source of damage.
        /// </summary>
        public static readonly Real REPULSION_TIMEOUT_INTERVAL = 5;

        /// <summary>
        /// The sizes of an AI commander's task board: its queues, the tasks a queue holds, the
        /// queue tasks go to by default, and the reach added to an ability's range for its tasks.
        /// </summary>
        public const int TASK_BOARD_QUEUE_CAPACITY = 4;
        public const int TASK_QUEUE_CAPACITY = 8;
        public const int TASK_BOARD_DEFAULT_QUEUE_INDEX = 0;
        public static readonly Real TASK_ABILITY_RANGE_PADDING = Real.One;
    }
}
