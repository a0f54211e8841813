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
    /// A type a commander owns: its kind, its resources by slot, its entities.
    /// </summary>
    public sealed class OwnedType
    {
        public OwnedTypeValue Value = new OwnedTypeValue();
        public readonly Collection<int> Resources = new Collection<int>(4);
        public readonly OwnedTypeEntities Entities = new OwnedTypeEntities();
    }
}
