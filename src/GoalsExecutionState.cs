namespace Carbon.Simulation
{
    /// <summary>
    /// Used to indicate whether the AbilityQueue is currently processing an automatic or player-issued AbilityOrder.
    /// GoalsProcessor steps a GoalsComponent through Undefined (a new or reused component, so it
    /// must stay the zero value), Active, Complete and PendingTransition.
    /// </summary>
    public enum GoalsExecutionState
    {
        Undefined,
        Active,
        Complete,
        PendingTransition,
        /// <summary>
        /// The same two states as AbilityOrdersExecutionState, but for the goal queue.
        /// </summary>
        ExecutingAutomaticGoal,
        ExecutingAssignedQueue
    }
}
