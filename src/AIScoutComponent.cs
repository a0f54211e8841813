using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// The AI commander's scouting: whether it drives army production.
    /// </summary>
    public sealed class AIScoutComponent
    {
        public bool IsArmyProductionEnabled;
    }
}
