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
    /// The AI commander's data as the tactical processor reads it: the kinds of group it leads.
    /// </summary>
    public static class AICommanderAttributes
    {
        public enum AIGroupType
        {
            ArmyGroup,
            WorkerGroup,
            TaskGroup,
        }
    }
}
