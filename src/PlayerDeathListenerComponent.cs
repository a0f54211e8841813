using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// The players whose death a building listens to.
    /// </summary>
    public sealed class PlayerDeathListenerComponent
    {
        public int[] Players = new int[0];
    }
}
