namespace Carbon.Simulation
{
    /// <summary>
    /// Values are spaced apart and ordered, so stages can be compared with &lt; and &gt; and new
    /// stages fitted in between.
    /// </summary>
    public enum EntityLifetimeStage
    {
        Shutdown = -1,
        None = 0,
        /// <summary>
        /// Production comes numerically before Instantiation.
        /// </summary>
        Production = 5,  // Construction animations are playing, and this entity is being constructed from common resources
        Instantiation = 10,
        Construction = 20, // Construction animations are done, but the Entity is being constructed from its resource contribution now
        Completed = 30,
    }
}
