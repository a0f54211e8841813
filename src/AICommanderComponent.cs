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
    /// An AI commander's assigned entities: the units its tasks were given to.
    /// </summary>
    public sealed class AICommanderComponent
    {
        public readonly Collection<Entity<Sim>> AssignedEntities = new Collection<Entity<Sim>>();
        public readonly Collection<Entity<Sim>> Commanders = new Collection<Entity<Sim>>();

        /// <summary>
        /// A team's AI commanders by their role: the captain leads the others.
        /// </summary>
        public enum CommanderType
        {
            Captain,
            Lieutenant,
        }

        public readonly Dictionary<CommanderType, Collection<Entity<Sim>>> AICommanders = new Dictionary<CommanderType, Collection<Entity<Sim>>>
        {
            { CommanderType.Captain, new Collection<Entity<Sim>>() },
            { CommanderType.Lieutenant, new Collection<Entity<Sim>>() },
        };
    }
}
