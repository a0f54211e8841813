namespace Carbon.Simulation
{
    /// <summary> Used to determine which end of a registry to remove entities from when requesting.
    /// FirstInRegistry invokes RemoveFirst, while LastInRegistry invokes RemoveLast. </summary>
    public enum RequestRegisteredMode
    {
        /// <summary>
        /// Picks which end of the registry an entity is removed from.
        /// </summary>
        FirstInRegistry,
        LastInRegistry
    }
}
