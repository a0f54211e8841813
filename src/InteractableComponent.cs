namespace Carbon.Simulation
{
    /// <summary>
    /// Marks an entity that players interact with; the checkpoint save keeps such entities even
    /// when they have no armor.
    /// </summary>
    public sealed class InteractableComponent : PooledComponentBase<Sim, InteractableComponent>
    {
    }
}
