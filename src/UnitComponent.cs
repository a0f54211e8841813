using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// A unit as the AI infrastructure reads it.
    /// </summary>
    public sealed class UnitComponent
    {
        public Entity<Sim> This;
        public int PlayerIndex;
        public Real Radius;
        public UnitTypeAttributes Attributes = new UnitTypeAttributes();
    }
}
