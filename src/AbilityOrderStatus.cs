namespace Carbon.Simulation
{
    /// <summary>
    /// Describes the ongoing execution of a single AbilityOrder. High-level status of an AbilityOrder, which is a goal + actions to be run to satisfy that goal.
    /// </summary>
    public enum AbilityOrderStatus
    {
        /// <summary>
        /// Queued comes before Started; Cancelled and Stopped are the two distinct ways an order
        /// ends.
        /// </summary>
        Queued,
        Cancelled,
        Started,
        Stopped
    }
}
