using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// What the build order reads of the commander while its rules are evaluated: a copy of its
    /// resources, its task board and its counts.
    /// </summary>
    public readonly struct BuildOrderContext
    {
        public readonly Collection<int> Resources;
        public readonly TaskBoardComponent TaskBoard;
        public readonly PlayerCommanderComponent.CommanderAttributes CommanderAttributes;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public BuildOrderContext(Collection<int> resources, TaskBoardComponent taskBoard, PlayerCommanderComponent.CommanderAttributes commanderAttributes)
        {
            Resources = resources;
            TaskBoard = taskBoard;
            CommanderAttributes = commanderAttributes;
        }
    }
}
