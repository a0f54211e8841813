/*
 * Wraps a context object as a player's world; PlayerEntity puts its entity here.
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

    public readonly struct PlayerWorld
    {
        public readonly object Context;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public PlayerWorld(object context)
        {
            Context = context;
        }
    }
}
