using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Map;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// How likely an entity is to call for help when attacked.
    /// </summary>
    public sealed class AssistProbabilityComponent
    {
        public Real Probability;
    }
}
