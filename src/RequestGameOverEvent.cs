using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Scripting.Lua;
using Carbon.Simulation.Common.Components;
using Carbon.Simulation.Data;
using Carbon.Core.Collections;
using Carbon.Core.Entities;

namespace Carbon.Simulation
{
    /// <summary>
    /// This event is dispatched from: <see cref="GameOverCalculationSystem"/> .
    /// <para/>The systems that subscribe to respond to this event:
    ///     <see cref="GameOverEvaluationSystem{Sim}"/> (Normal)
    /// </summary>
    public sealed class RequestGameOverEvent : SynchronousEvent<RequestGameOverEvent>
    {
        /// <summary>
        /// Which commanders have been logically eliminated.
        /// </summary>
        private Collection<Entity<Sim>> mCommanderRank;

        /// <summary>
        /// Get a collection of all commanders who were eliminated ordered from first eliminated to last. The commanders that are still alive will be in order of their health/starting experience.
        /// </summary>
        public Collection<Entity<Sim>> CommanderRank
        {
            get { return mCommanderRank; }
            private set { mCommanderRank = value; }
        }

        // Properties --------------------
        public Real Delay { get; private set; }

        // Methods --------------------
        /// <param name="commanderTable">A lua table representing the list of players who are possibly victorious.</param>
        /// <param name="delay">A delay after which to actually attempt to evaluate the victor.</param>
        public static RequestGameOverEvent GetEvent(LuaTable commanderTable, Real delay)
        {
            // The Lua table is turned into a list of entity references, bounded by the entity
            // index range.
            Collection<Entity<Sim>> commanderCollection = GetReferenceListFromLuaTable<Entity<Sim>>(commanderTable, Entity<Sim>.MaximumIndex);

            return GetEvent(commanderCollection, delay);
        }

        /// <param name="delay">A delay after which to actually attempt to evaluate the victor.</param>
        public static RequestGameOverEvent GetEvent(Collection<Entity<Sim>> commanderRank, Real delay)
        {
            var result = Reserve();
            result.CommanderRank = Collection<Entity<Sim>>.Reserve();
            // The given list is referenced rather than copied, unlike GameOverEvent. It is
            // disposed on release through the wrapper reserved here.
            result.CommanderRank.Reference(commanderRank);
            result.Delay = delay;

            return result;
        }

        public static RequestGameOverEvent GetEvent(Entity<Sim> victoriousEntity, Real delay)
        {
            // A one-commander list is reserved here.
            return GetEvent(Collection<Entity<Sim>>.Reserve(victoriousEntity), delay);
        }

        protected override void OnEventReleased()
        {
            CommanderRank?.Dispose();
            CommanderRank = null;

            // Delay is reset so a pooled instance starts again at zero.
            Delay = 0;
        }
    }
}
