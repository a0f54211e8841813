using Carbon.Core.Entities;

namespace Carbon.Simulation
{
    /// <summary> Command object for controlling mover behaviour State. Different states may exhibit different movement characteristics
    /// or have different movement modification support from the mover that owns them. These commands are routed to the active behaviour State. </summary>
    public abstract class MovementStateBase
    {
        /// <summary>
        /// Enter and Exit run when a mover switches between states; TickState runs every tick while
        /// this state is active.
        /// </summary>
        public abstract void Enter(Entity<Sim> moverEntity, MovementStatePayload payload);
        public abstract void Exit(Entity<Sim> moverEntity, MovementStatePayload payload);
        public abstract void TickState(Entity<Sim> moverEntity, MovementStatePayload payload);
        /// <summary>
        /// Included in the simulation checksum, so it must depend only on simulation state.
        /// </summary>
        public abstract int GetChecksum();
    }
}
