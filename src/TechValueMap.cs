/*
 * Maps integer indices to TechValue entries in a Dictionary; TryGet returns false and sets the
 * value to null for an index that is missing.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    using System.Collections.Generic;

    public sealed class TechValueMap
    {
        public readonly Dictionary<int, TechValue> Values = new Dictionary<int, TechValue>();

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool TryGet(int index, out TechValue value)
        {
            return Values.TryGetValue(index, out value);
        }
    }
}
