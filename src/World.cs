using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Map;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// What the world shows of the AI's tasks: nothing the simulation keeps.
    /// </summary>
    public static class World
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void OnTaskAssigned(TaskBase task, Entity<Sim> commander, Entity<Sim> assignee)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void OnAIMassiveAttack(TaskBase task)
        {
        }
    }
}
