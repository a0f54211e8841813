namespace Carbon.Simulation
{
    /// <summary> Determines whether a loop action should exhaust the configured loop count or execute indefinitely until some external condition breaks the loop. </summary>
    public enum LoopExecutionType
    {
        /// <summary>
        /// Indefinite loops ignore the count and end only when something outside breaks them.
        /// </summary>
        Indefinite,
        IterationCount
    }
}
