namespace Carbon.Simulation
{
    /// <summary>
    /// Used to indicate whether the AbilityQueue is currently processing an automatic or player-issued AbilityOrder.
    /// </summary>
    public enum AbilityOrdersExecutionState
    {
        /// <summary>
        /// Matches GoalsExecutionState in meaning; keep the two in step if either changes.
        /// </summary>
        ExecutingAutomaticGoal,
        ExecutingAbilityOrder
    }
}
