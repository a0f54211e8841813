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
    /// The AI's economy of massive attacks: a task when the economy can afford one (none here).
    /// </summary>
    public sealed class AIAttackEconomy
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public TaskBase GetTaskIfEnoughInEconomy()
        {
            return null;
        }
    }
}
