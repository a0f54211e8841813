/*
 * Wraps an integer index in a readonly struct, with index 0 meaning no tech type, so
 * default(TierTechType) also reads as null because its Index is 0.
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

    /// <summary>
    /// The tech type of a roster tier (none: null).
    /// </summary>
    public readonly struct TierTechType
    {
        public readonly int Index;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public TierTechType(int index)
        {
            Index = index;
        }

        public bool IsNull => Index == 0;
    }
}
