/*
 * An ability known by its attribute data.
 */
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public interface IKeyedAbility
    {
        AbilityAttributes Attributes { get; }
    }
}
