/*
 * Looks up a commander's HQ through its AIInfrastructureComponent and returns Entity<Sim>.None
 * when the commander has no such component; otherwise it returns whatever HQEntity holds.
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
    /// A commander's town centre: its HQ.
    /// </summary>
    public static class UtilityGame
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Entity<Sim> TownCenter(Entity<Sim> commander, ProcessWorld<Sim, SimCreationPayload> world)
        {
            AIInfrastructureComponent infrastructure = commander.GetComponent<AIInfrastructureComponent>();
            return infrastructure != null ? infrastructure.HQEntity : Entity<Sim>.None;
        }
    }
}
