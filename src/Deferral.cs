using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    using System.Collections.Generic;

    /// <summary>
    /// A scope whose changes to the entities' type collections are applied at once or queued.
    /// </summary>
    public sealed class Deferral : System.IDisposable
    {
        public SimDeferral.Strategy Strategy = SimDeferral.Strategy.Immediate;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Dispose()
        {
        }
    }
}
