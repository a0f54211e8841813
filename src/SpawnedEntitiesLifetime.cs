namespace Carbon.Simulation
{
    /// <summary> Used in regards to spawning entities </summary>
    public enum SpawnedEntitiesLifetime
    {
        Unbound,
        /// <summary>
        /// BoundWithAction ties spawned entities to the lifetime of the action that spawned them.
        /// </summary>
        BoundWithAction,
        /// <summary>
        /// OnlySpawn spawns the entities and is done: the action succeeds at once and leaves them
        /// to their own lifetime.
        /// </summary>
        OnlySpawn
    }
}
