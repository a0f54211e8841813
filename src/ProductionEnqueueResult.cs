namespace Carbon.Simulation
{
    public enum ProductionEnqueueResult
    {
        /// <summary>
        /// Result of trying to add an item to the production queue.
        /// </summary>
        Success,
        Fail
    }
}
