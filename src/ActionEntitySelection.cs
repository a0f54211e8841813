namespace Carbon.Simulation
{
    /// <summary>
    /// Describes one of three available entities in an action sequence
    /// </summary>
    public enum ActionEntitySelection
    {
        /// <summary>
        /// Entity-only subset; the values line up with the first three ActionTargetSelection
        /// members.
        /// </summary>
        Initiator,
        Source,
        Target
    }
}
