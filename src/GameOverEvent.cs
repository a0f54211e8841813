using Carbon.Core.Events;
using Carbon.Core.Entities;
using Carbon.Core.Collections;
using Carbon.Simulation.Common.Components;
using Carbon.Simulation.Data;
using Carbon.Core;

namespace Carbon.Simulation
{
    /// <summary>
    /// This event is dispatched from: <see cref="GameOverCalculationSystem{Sim}"/> .
    /// <para/>The systems that subscribe to respond to this event:
    /// </summary>
    public class GameOverEvent : ExternalEvent<GameOverEvent>
    {
        // Fields -------------------------------
        private Collection<Entity<Sim>> mCommanderRank;

        // Properties ---------------------------
        /// <summary>
        /// The Commander who has Victory as the GameOverCommandingInformationComponent state.
        /// </summary>
        /// <summary>
        /// The entity the game was decided for, as the AI's group processor reads it.
        /// </summary>
        public Entity<Sim> Comparer => VictoriousEntity;

        public Entity<Sim> VictoriousEntity
        {
            get
            {
                // The winner is the first in the rank; with an empty rank this gives the default
                // entity.
                return mCommanderRank.Count > 0 ? mCommanderRank[0] : default;
            }
        }

        public Collection<Entity<Sim>> CommanderRank
        {
            get { return mCommanderRank; }
            private set { mCommanderRank = value; }
        }

        // Methods ------------------------------
        public override GameOverEvent Clone()
        {
            return GetEvent(mCommanderRank);
        }

        public static GameOverEvent GetEvent(Entity<Sim> victoriousEntity)
        {
            var result = Reserve();
            result.mCommanderRank = Collection<Entity<Sim>>.Reserve();
            result.mCommanderRank.Add(victoriousEntity);

            return result;
        }

        public static GameOverEvent GetEvent(Collection<Entity<Sim>> commanderRank)
        {
            // Copy the per-commander seriatim list of possibly-victorious commanders so we can free the event to the ObjectPool
            var result = Reserve();
            result.mCommanderRank = Collection<Entity<Sim>>.Reserve();
            // The caller's list is copied, so the caller stays free to dispose or reuse its own
            // list.
            result.mCommanderRank.Copy(commanderRank);

            return result;
        }

        /// <summary>
        /// Dispose hands the owned list back, and null stops a later release from disposing it
        /// twice.
        /// </summary>
        protected override void OnEventReleased()
        {
            mCommanderRank?.Dispose();
            mCommanderRank = null;
        }
    }
}
