using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// The population a type of each movement state takes.
    /// </summary>
    public sealed class TeamedMovableStateData : EntityBlueprintElement
    {
        public int PopulationCost;
    }
}
