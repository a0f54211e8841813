using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// A type's cost by resource slot (four).
    /// </summary>
    public sealed class BuildCostAttributes
    {
        public readonly Collection<int> Amount = new Collection<int>(4);
    }
}
