using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// A unit on its way back to base.
    /// </summary>
    public sealed class AIReturnToBaseComponent
    {
        public Entity<Sim> Target;
    }
}
