using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// What an AI commander keeps beside its commander: its harvesting (its resource nodes and the
    /// ability that makes its workers) and its infrastructure (its build order, what it produces).
    /// </summary>
    public sealed class AICommanderExtraComponent
    {
        public AIHarvestingComponent AIHarvestingComponent;
        public AIInfrastructureComponent AIInfrastructureComponent;
    }
}
