namespace Carbon.Simulation
{
    /// <summary>
    /// Used to indicate whether the AbilityQueue is currently processing an automatic or player-issued AbilityOrder.
    /// </summary>
    public enum GoalsExecutionState
    {
        /// <summary>
        /// The same two states as AbilityOrdersExecutionState, but for the goal queue.
        /// </summary>
        ExecutingAutomaticGoal,
        ExecutingAssignedQueue
    }
}
