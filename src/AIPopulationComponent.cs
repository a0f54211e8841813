using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// The AI commander's population and its free resources, by kind.
    /// </summary>
    public sealed class AIPopulationComponent
    {
        public int Population;
        public int PopulationCap;
    }
}
