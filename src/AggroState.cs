namespace Carbon.Simulation
{
    /// <summary> Used exclusively to describe leash retreat state of an attack group </summary>
    public enum AggroState
    {
        /// <summary>
        /// A state machine for an attack group's leash; the two retreat states say which movement
        /// mode is used to return.
        /// </summary>
        NotInAggro,   // No retreat leash broken - normal operation
        InAggro,      // Retreat leash broken - move or attack
        RetreatMove,  // Retreat leash broken - moving (MovementState)
        RetreatAttackMove,  // Retreat leash broken - attack-moving (AttackMoveOrderState)
    }
}
