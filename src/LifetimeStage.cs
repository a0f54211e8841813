using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// The stage of an entity's life the AI reacts to.
    /// </summary>
    public enum LifetimeStage
    {
        None,
        Created,
        Destroyed,
        Released = Destroyed,
    }
}
