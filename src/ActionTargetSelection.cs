namespace Carbon.Simulation
{
    /// <summary>
    /// Describes one of three available entities OR positions in an action sequence.
    /// </summary>
    public enum ActionTargetSelection
    {
        /// <summary>
        /// The first three members name entities and the last three name their positions;
        /// ActionPositionSelection depends on this numbering.
        /// </summary>
        Initiator,
        Source,
        Target,
        InitiatorPosition,
        SourcePosition,
        TargetPosition
    }
}
