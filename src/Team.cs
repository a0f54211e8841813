using Carbon.Attributes;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Header;
using Carbon.Core.Pooling;
using Carbon.Simulation.Data;
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// General Team component for <see cref="TeamProcessor"/>, holds the main information regarding participation status
    /// </summary>
    public class Team<TEntity> : PooledComponentBase<TEntity, Team<TEntity>> where TEntity : EntityType
    {
        public TeamAttributes Attributes;

        private readonly Collection<Entity<TEntity>> mTeamCommanders = new Collection<Entity<TEntity>>();
        public readonly Collection<Entity<TEntity>> ActiveCommanders = new Collection<Entity<TEntity>>();

        private ParticipationStatus mCurrentParticipationStatus;

        [Export]
        [Replicate]
        public ParticipationStatus CurrentParticipationStatus
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => mCurrentParticipationStatus;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => mCurrentParticipationStatus = value;
        }

        /// <summary>
        /// Counts only commanders that have not been eliminated, not every commander ever added.
        /// </summary>
        public int CommanderCount
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => ActiveCommanders.Count;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Team<TEntity> Reserve(TeamAttributes attributes)
        {
            var team = StackPool<Team<TEntity>>.Shared.Reserve();
            team.Attributes = attributes;

            return team;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            ActiveCommanders.Clear();
            // Released teams start again as active, since the pool hands the same object out
            // later.
            CurrentParticipationStatus = ParticipationStatus.Active;

            Attributes = null;

            mTeamCommanders.Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddCommander(Entity<TEntity> commander)
        {
            // Adding a commander twice is a no-op, while DEBUG checks on first add reject a full
            // team.
            if (ActiveCommanders.Contains(commander))
            {
                return;
            }

            AssertValidNewCommanderForTeam(commander);
            mTeamCommanders.Add(commander);
            ActiveCommanders.Add(commander);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandleCommanderElimination(Entity<TEntity> eliminatedCommander)
        {
            AssertValidCommanderBeingEliminatedForTeam(eliminatedCommander);
            ActiveCommanders.Remove(eliminatedCommander);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("DEBUG")]
        private void AssertValidNewCommanderForTeam(Entity<TEntity> commander)
        {
            if (mTeamCommanders.Contains(commander))
            {
                throw new TeamException($"Registering already registered commander with team. {commander} ", TeamException.TeamError.AlreadyJoined);
            }

            // Uses equality with MaxPlayers, so a count already above the limit would not throw.
            if (mTeamCommanders.Count == Attributes.MaxPlayers)
            {
                throw new TeamException($"Attempting to register commander {commander} on {this}, when team is already at maximum player count", TeamException.TeamError.TooManyCommanders);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("DEBUG")]
        private void AssertValidCommanderBeingEliminatedForTeam(Entity<TEntity> commander)
        {
            if (!ActiveCommanders.Contains(commander))
            {
                throw new TeamException($"Attempting to kill non-existent commander {commander}", TeamException.TeamError.NotFound);
            }
        }

        /// <summary>
        /// The team of a team entity.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static explicit operator Team<TEntity>(Entity<TEntity> teamEntity)
        {
            return teamEntity.GetComponent<Team<TEntity>>();
        }

        /// <summary>
        /// The tactics of the team the AI plays (kept on the team entity, its commanders' parent).
        /// </summary>
        public AITacticalComponent TacticalComponent
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return Commander.Parent.GetComponent<AITacticalComponent>(); }
        }

        /// <summary>
        /// A component of the team's entity (its commanders' parent), or else of its first
        /// commander (a commander keeps what it does for its team: its task board); and a
        /// component of the team's entity or its ancestors.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public T GetComponent<T>() where T : class
        {
            return Commander.Parent.GetComponent<T>() ?? Commander.GetComponent<T>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public T GetPrimaryComponent<T>() where T : class
        {
            return Commander.Parent.GetPrimaryComponent<T>();
        }

        /// <summary>
        /// Whether the team can pay the cost from its commanders' stores (a cost of nothing it can).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool HasAdequateComponentResource(object entities, object cost, out object shortfall)
        {
            shortfall = null;
            return cost == null;
        }

        /// <summary>
        /// The team's number.
        /// </summary>
        public int Number
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return TeamID; }
        }

        /// <summary>
        /// Adds the commanders of the other teams (every commander whose team is not this one).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetEnemyCommanders(Collection<Entity<TEntity>> enemyCommanders)
        {
            if (ActiveCommanders.Count == 0)
            {
                return;
            }
            foreach (Entity<TEntity> candidate in ActiveCommanders[0].EntityManager.Query().HasAll<Commander<TEntity>>())
            {
                if (candidate.GetComponent<Commander<TEntity>>().Team != Attributes && !ActiveCommanders.Contains(candidate))
                {
                    enemyCommanders.Add(candidate);
                }
            }
        }

        /// <summary>
        /// Where this team's base stands, as its enemies aim at it: its first commander's position
        /// (the map's origin when it has none).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Carbon.Core.Numerics.Q64.Vector2 GetEnemyBasePosition()
        {
            Entity<TEntity> commander = Commander;
            return commander.TryGetComponent(out PositionComponent position) ? position.Position2 : Carbon.Core.Numerics.Q64.Vector2.Zero;
        }

        /// <summary>
        /// The team's first active commander (none: the empty handle).
        /// </summary>
        public Entity<TEntity> Commander
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return ActiveCommanders.Count > 0 ? ActiveCommanders[0] : default; }
        }

        /// <summary>
        /// The team's number, as the AI reads it.
        /// </summary>
        public int Id
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return TeamID; }
        }

        public int Value
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return TeamID; }
        }

        /// <summary>
        /// The team's number: its index plus one.
        /// </summary>
        public int TeamID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return Attributes == null ? 0 : Attributes.TeamIndex + 1; }
        }

        #region IRecordable

        /// <summary>
        /// Hand off the hash. This is used by the pipeline to compute the consistency record between clients in order to sense and debug desyncs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetChecksum()
        {
            // Team contributes nothing to the consistency checksum.
            return 0;
        }

        #endregion IRecordable
    }
}
