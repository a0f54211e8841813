using Carbon.Core.Entities;
using Carbon.Simulation.Data;
using Carbon.Core.Numerics.Q64;
using System.Runtime.CompilerServices;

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

        /// <summary>
        /// The power-up this version put on the map, and how often it was picked up.
        /// </summary>
        public Entity<Sim> PowerUpEntity;
        public int PickedUpCount;

        //
        // IMPORTANT
        //
        // Storage of anything outside of the core data above should be avoided. 
        // Otherwise we break the rollback functionality which relies on this version
        // being able to completely restore the state to the values above.
        //

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Reset()
        {
            CurrentState = null;
            ActionAttributes = null;
            TimeSpentInState = Real.Zero;
            PowerUpEntity = Entity<Sim>.None;
            PickedUpCount = 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetChecksum()
        {
            unchecked
            {
                return (CurrentState?.GetChecksum() ?? 0)
                    + (ActionAttributes?.GetChecksum() ?? 0)
                    + TimeSpentInState.GetChecksum()
                    + PowerUpEntity.GetChecksum()
                    + PickedUpCount;
            }
        }
    }
}
