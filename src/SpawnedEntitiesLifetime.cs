namespace Carbon.Simulation
{
    /// <summary> Used in regards to spawning entities </summary>
    public enum SpawnedEntitiesLifetime
    {
        Unbound,
        /// <summary>
        /// BoundWithAction ties spawned entities to the lifetime of the action that spawned them.
        /// </summary>
        BoundWithAction
    }
}
