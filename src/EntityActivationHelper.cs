using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// Helper for entity activation.
    /// </summary>
    public static class EntityActivationHelper
    {
    }
}
