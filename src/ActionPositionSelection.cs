namespace Carbon.Simulation
{
    public enum ActionPositionSelection
    {
        /// <summary>
        /// Values are cast from ActionTargetSelection, so a position choice can be converted
        /// straight back into that enum.
        /// </summary>
        Initiator = (int)ActionTargetSelection.InitiatorPosition,
        Source = (int)ActionTargetSelection.SourcePosition,
        Target = (int)ActionTargetSelection.TargetPosition,
    }
}
