/*
 * Wraps a commander entity as a player index. It converts to an int through the commander's Id.
 * GetEntity passes the commander, as a player entity, to an action.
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
    /// A player's index, and the player's entity handed to an action.
    /// </summary>
    public readonly struct PlayerIndex
    {
        public readonly Entity<Sim> Commander;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public PlayerIndex(Entity<Sim> commander)
        {
            Commander = commander;
        }

        /// <summary>
        /// The conversion is implicit, so a PlayerIndex can go wherever an int is expected and
        /// yields Commander.Id.
        /// </summary>
        public static implicit operator int(PlayerIndex playerIndex) => playerIndex.Commander.Id;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void GetEntity(System.Action<object, PlayerEntity> action)
        {
            // For an invalid commander the action is never called.
            if (Commander.IsValid)
            {
                // The first argument is always null.
                action(null, new PlayerEntity(Commander));
            }
        }
    }
}
