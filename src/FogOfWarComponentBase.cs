using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;

namespace Carbon.Simulation
{
    /// <summary>
    /// Per-entity record of how each commander currently sees the entity, and how it saw it on the
    /// previous tick.
    /// </summary>
    public abstract class FogOfWarComponentBase<TEntity, TComponent> : PooledComponentBase<TEntity, TComponent>
        where TEntity : EntityType
        where TComponent : FogOfWarComponentBase<TEntity, TComponent>, new()
    {
        #region public const
        protected const int kExpectedUsers = 8;
        #endregion
        #region public members
        //Current status for each commander. states are revisited after vision processing.
        public Dictionary<Entity<TEntity>, SpotState> CommanderSpotMap = new Dictionary<Entity<TEntity>, SpotState>(kExpectedUsers);

        //status from previous simulation tick
        public Dictionary<Entity<TEntity>, SpotState> PreviousCommanderSpotMap = new Dictionary<Entity<TEntity>, SpotState>(kExpectedUsers);
        #endregion
        #region public abstract properties
        public abstract bool EntityIsMemorable { get; }
        public abstract bool EntityIsInStealthMode { get; }
        #endregion
        #region protected methods
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            CommanderSpotMap.Clear();
            PreviousCommanderSpotMap.Clear();
        }
        /// <summary>
        /// Adds the state if none exists. Otherwise it replaces the stored state only when the new
        /// one is greater (Hidden, then Revealed, then Spotted). For example, a stored Spotted
        /// against a new Revealed is kept, so the method returns false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SetCurrentSpotStateForCommanderIfGreater(SpotState spotState, Entity<TEntity> commander)
        {
            if (!CommanderSpotMap.TryGetValue(commander, out SpotState currentSpotState))
            {
                CommanderSpotMap.Add(commander, spotState);
                return true;
            }

            if (currentSpotState >= spotState)
            {
                return false;
            }

            CommanderSpotMap[commander] = spotState;
            return true;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool HasCurrentSpotStateForCommander(Entity<TEntity> commander)
        {
            return CommanderSpotMap.ContainsKey(commander);
        }
        /// <summary>
        /// The indexer throws if the commander has no entry, so callers check
        /// HasCurrentSpotStateForCommander first.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SpotState GetCurrentSpotStateForCommander(Entity<TEntity> commander)
        {
            return CommanderSpotMap[commander];
        }
        /// <summary>
        /// A commander without an entry counts as not seeing the entity.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsSeenByCommander(Entity<TEntity> commander)
        {
            return CommanderSpotMap.ContainsKey(commander) && CommanderSpotMap[commander] != SpotState.Hidden;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsSpottedByCommander(Entity<TEntity> commander)
        {
            return CommanderSpotMap.ContainsKey(commander) && CommanderSpotMap[commander] == SpotState.Spotted;
        }
        #endregion
    } // End of FogOfWarComponentBase class

}
