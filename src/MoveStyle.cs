namespace Carbon.Simulation
{
    /// <summary> Describes whether a mover should snap to a new direction (Snap) or slowly turn towards it (Steer). </summary>
    public enum MoveStyle
    {
        /// <summary>
        /// Strafe is a third style, not covered by the snap and steer description above.
        /// </summary>
        Snap,
        Steer,
        Strafe,
    }
}
