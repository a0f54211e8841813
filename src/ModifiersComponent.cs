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
    /// A player's modifiers: those of a tech type are applied to it.
    /// </summary>
    public sealed class ModifiersComponent
    {
        public ModifierSet Modifiers = new ModifierSet();
    }
}
