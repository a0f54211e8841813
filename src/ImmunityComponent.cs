namespace Carbon.Simulation
{
    using Carbon.Core.Entities;

    /// <summary>
    /// The component that ImmunityAttributes names as its component type. It carries no state:
    /// immunity checks read the buffed ImmunityAttributes element of the entity (ImmunityHelper).
    /// </summary>
    public sealed class ImmunityComponent : PooledComponentBase<Sim, ImmunityComponent>
    {
    }
}
