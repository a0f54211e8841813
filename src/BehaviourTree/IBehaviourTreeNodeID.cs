namespace Carbon.Simulation.BehaviourTree
{
    /// <summary>
    /// Marks the ID space of behaviour tree nodes (ID&lt;IBehaviourTreeNodeID&gt;).
    /// </summary>
    public interface IBehaviourTreeNodeID
    {
    }
}
