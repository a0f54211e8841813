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
    /// The resources the AI harvests first, in order.
    /// </summary>
    public sealed class AIHarvestingPriority
    {
        public Reference<InventoryAttributes> Resource;
    }
}
