using Carbon.Core.Events;
using Carbon.Core.Entities;
using Carbon.Core;

namespace Carbon.Simulation
{
    /// <summary>
    /// This event is dispatched from: <see cref="CommanderEliminationSystem{Sim}"/> .
    /// <para/>The systems that subscribe to respond to this event:
    /// </summary>
    public class EliminateCommanderEvent : SynchronousEvent<EliminateCommanderEvent>
    {
        /// <summary>
        /// The Commander, should he be alive, to be eliminated.
        /// </summary>
        public Entity<Sim> CommanderToEliminate { get; private set; }

        public static EliminateCommanderEvent GetEvent(Entity<Sim> commanderToEliminate)
        {
            var result = Reserve();
            result.CommanderToEliminate = commanderToEliminate;

            return result;
        }

        protected override void OnEventReleased()
        {
            // Clears the handle before the instance goes back to the pool.
            CommanderToEliminate = default(Entity<Sim>);
        }
    }
}
