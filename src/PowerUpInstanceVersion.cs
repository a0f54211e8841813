using Carbon.Simulation.Data;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    /// <summary>
    /// Rollback snapshot of a power-up; restoring it must return the power-up to exactly these
    /// values.
    /// </summary>
    public struct PowerUpInstanceVersion
    {
        public BasePowerUpInstanceState CurrentState;
        public PowerUpActionAttributes ActionAttributes;

        /// <summary>
        /// Resets when the power-up enters a new state.
        /// </summary>
        public Real TimeSpentInState; // Time spent in "this" state

        //
        // IMPORTANT
        //
        // Storage of anything outside of the core data above should be avoided. 
        // Otherwise we break the rollback functionality which relies on this version
        // being able to completely restore the state to the values above.
        //
    }
}
