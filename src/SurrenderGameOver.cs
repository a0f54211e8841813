/*
 * Pooled game-over event that carries a ranking of commanders, with the winner as the first entry.
 * The static constructor sets up a pool of ten. Both GetEvent overloads reserve an instance and
 * append to its ranking. Clone copies the ranking into another reserved event, and release clears
 * the ranking so a reused instance starts empty.
 */
using Carbon.Core;
using Carbon.Core.Events;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.GameModes;

namespace Carbon.Simulation
{
    public class SurrenderGameOver : ExternalEvent<SurrenderGameOver>
    {
        /// <summary>
        /// Reads the first ranked commander, so the ranking needs at least one entry.
        /// </summary>
        public Entity<Sim> WinningEntity => CommanderRank[0];
        public Collection<Entity<Sim>> CommanderRank { get; private set; }

        public SurrenderGameOver()
        {
            // Starts with room for six commanders.
            CommanderRank = new Collection<Entity<Sim>>(6);
        }

        static SurrenderGameOver()
        {
            InitializePool(10);
        }

        public override SurrenderGameOver Clone()
        {
            return GetEvent(CommanderRank);
        }

        public static SurrenderGameOver GetEvent(Entity<Sim> winningEntity)
        {
            SurrenderGameOver surrenderGameOverEvent = Reserve();
            surrenderGameOverEvent.CommanderRank.Add(winningEntity);

            return surrenderGameOverEvent;
        }

        public static SurrenderGameOver GetEvent(Collection<Entity<Sim>> CommanderRank)
        {
            SurrenderGameOver surrenderGameOverEvent = Reserve();
            surrenderGameOverEvent.CommanderRank.AddRange(CommanderRank);
            return surrenderGameOverEvent;
        }

        protected override void OnEventReleased()
        {
            // Required because both GetEvent overloads append to the ranking instead of replacing
            // it.
            CommanderRank.Clear();
        }
    }
}
