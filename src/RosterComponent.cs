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
    /// A town centre's roster: the techs of its tiers by type.
    /// </summary>
    public sealed class RosterComponent
    {
        public readonly RosterValues Values = new RosterValues();
    }
}
