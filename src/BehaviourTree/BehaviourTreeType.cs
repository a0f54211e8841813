namespace Carbon.Simulation.BehaviourTree
{
    /// <summary>
    /// The default trees a group member falls back to: plain, while aggroed, while moving. The
    /// library finds each as the tree data of the same name.
    /// </summary>
    public enum BehaviourTreeType
    {
        None = 0,
        Default,
        DefaultAggro,
        DefaultMove,
    }
}
