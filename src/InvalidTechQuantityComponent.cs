using Carbon.Core.Entities;

namespace Carbon.Simulation
{
    /// <summary>
    /// Marks an entity whose tech quantity is no longer valid; the tech tree processor releases
    /// such entities when it starts.
    /// </summary>
    public sealed class InvalidTechQuantityComponent : PooledComponentBase<Sim, InvalidTechQuantityComponent>
    {
    }
}
