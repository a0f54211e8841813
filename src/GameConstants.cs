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
    }
}
