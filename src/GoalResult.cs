namespace Carbon.Simulation
{
    /// <summary> An enumeration used to categorize the result of functions within IAbilityGoal. </summary>
    public enum GoalResult
    {
        /// <summary>
        /// None means the goal has not yet finished.
        /// </summary>
        None,
        Complete,
        Interrupted,
        /// <summary>
        /// The goals processor exited the goal after it signalled completion (AutoExit), or the
        /// whole active stack was exited (Exit).
        /// </summary>
        AutoExit,
        Exit
    }
}
