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
    /// The data of the game by kind, and the abilities' store: the abilities an ability depends on,
    /// by priority (this version's abilities depend on none).
    /// </summary>
    public sealed class AttributesManager
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public T GetAttributes<T>() where T : class, new()
        {
            return new T();
        }
    }
}
