namespace Carbon.Simulation
{
    /// <summary>
    /// Completion events supported by action lists.
    /// </summary>
    public enum ActionCollectionCompletionEventType
    {
        /// <summary>
        /// What happens to the source of an action list once the list completes; None leaves the
        /// source unchanged.
        /// </summary>
        None,
        RemoveComponent, // removes the source of an ActionCollection
        DespawnEntity,   // despawns the source of an ActionCollection
        KillEntity       // kills the source of an ActionCollection
    }
}
