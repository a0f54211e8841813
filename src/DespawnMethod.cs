namespace Carbon.Simulation
{
    /// <summary> Used to track the method with which an entity was freed </summary>
    public enum DespawnMethod
    {
        /// <summary>
        /// None means the entity has not been freed.
        /// </summary>
        None,
        Kill,
        Despawn,
        /// <summary>
        /// Destroyed at once, without going through its death or despawn.
        /// </summary>
        ImmediateDestroy,
    }
}
