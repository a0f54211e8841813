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
