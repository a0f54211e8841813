namespace Carbon.Simulation
{
    /// <summary> Used to determine if an occupant can load or unload. </summary>
    public enum OccupantState
    {
        /// <summary>
        /// Whether an occupant can be loaded or unloaded.
        /// </summary>
        Load,
        Unload
    }
}
