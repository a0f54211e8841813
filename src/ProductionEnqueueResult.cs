namespace Carbon.Simulation
{
    public enum ProductionEnqueueResult
    {
        /// <summary>
        /// Result of trying to add an item to the production queue.
        /// </summary>
        Success,
        Fail,
        /// <summary>
        /// The producer's queue for the item takes no more.
        /// </summary>
        QueueFull,
        /// <summary>
        /// The payer cannot pay the item's costs.
        /// </summary>
        NotEnoughInventory
    }
}
