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
    /// The kinds of owned types, the kind of the structures, a container of types and the number
    /// of tag owners.
    /// </summary>
    public enum TypesKind
    {
        Building,
        Unit,
        Doodad,
    }
}
