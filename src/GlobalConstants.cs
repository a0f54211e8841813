using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// The unit cap the build order keeps its overflow producers under.
    /// </summary>
    public static class GlobalConstants
    {
        public const int kPrimaryUnitCap = 200;
    }
}
