using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// A mover's states as the AI infrastructure reads them.
    /// </summary>
    public sealed class MovableComponent
    {
        public StateManagerCollection ThisStateManager = new StateManagerCollection();
    }
}
