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
    /// A resource node the AI's workers harvest at.
    /// </summary>
    public sealed class AIResourceNodeComponent
    {
        public InventoryAttributes Resource;
    }
}
