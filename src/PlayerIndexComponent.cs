using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// An entity's player index: its commander's.
    /// </summary>
    public sealed class PlayerIndexComponent
    {
        public PlayerIndex PlayerIndex;
    }
}
