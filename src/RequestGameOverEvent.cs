using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Scripting.Lua;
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
            // The Lua table's array part is turned into a list of entity references, in table
            // order.
            Collection<Entity<Sim>> commanderCollection = GetReferenceListFromLuaTable<Entity<Sim>>(commanderTable, commanderTable.Length);

            return GetEvent(commanderCollection, delay);
        }

        /// <param name="delay">A delay after which to actually attempt to evaluate the victor.</param>
        public static RequestGameOverEvent GetEvent(Collection<Entity<Sim>> commanderRank, Real delay)
        {
            var result = Reserve();
            result.CommanderRank = Collection<Entity<Sim>>.Reserve();
            // The given list is copied into the collection reserved here, which is disposed on
            // release; the caller keeps its own list.
            result.CommanderRank.AddRange(commanderRank);
            result.Delay = delay;

            return result;
        }

        public static RequestGameOverEvent GetEvent(Entity<Sim> victoriousEntity, Real delay)
        {
            // A one-commander list is reserved here.
            Collection<Entity<Sim>> commanderRank = Collection<Entity<Sim>>.Reserve();
            commanderRank.Add(victoriousEntity);
            return GetEvent(commanderRank, delay);
        }

        /// <summary>
        /// The first values of the table's array part (1 to count), converted to T.
        /// </summary>
        private static Collection<T> GetReferenceListFromLuaTable<T>(LuaTable table, int count)
        {
            Collection<T> references = Collection<T>.Reserve(count);
            for (int index = 1; index <= count && index <= table.Length; ++index)
            {
                references.Add((T)table[index]);
            }
            return references;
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
