/*
 * Maps tier tech types to tech values, keyed by the type's Index.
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

    public sealed class RosterValues
    {
        public readonly Dictionary<int, TechValue> Techs = new Dictionary<int, TechValue>();

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool TryAdd(TierTechType type, TechValue value)
        {
            // Dictionary.TryAdd returns false and keeps the stored value when the Index is already
            // present, so the first value added for an index wins.
            return Techs.TryAdd(type.Index, value);
        }
    }
}
