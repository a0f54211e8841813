namespace Carbon.Simulation
{
    using Carbon.Core;
    using Carbon.Core.Collections;
    using Carbon.Core.Entities;
    using Carbon.Core.Events;
    using Carbon.Core.Numerics.Q64;
    using Carbon.Core.Pipeline;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Match component that tracks every team and the teams still active. The game is over once no
    /// team is active.
    /// </summary>
    public class Match<TEntity> : PooledComponentBase<TEntity, Match<TEntity>>
        where TEntity : EntityType
    {
        public const int kMaxPlayers = 8;
        public const int kMaxTeams = 8;

        /// <summary>
        /// mTeams keeps every team ever added, up to kMaxTeams. mActiveTeams drops a team when it
        /// is eliminated.
        /// </summary>
        private readonly Collection<Entity<TEntity>> mTeams = new Collection<Entity<TEntity>>(kMaxTeams);
        private readonly Collection<Entity<TEntity>> mActiveTeams = new Collection<Entity<TEntity>>();
        private bool mGameOverEventIssued;
        public bool GameOverEventIssued
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.mGameOverEventIssued; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.mGameOverEventIssued = value; }
        }

        public bool IsGameOver
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this.mActiveTeams.IsEmpty;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Match<TEntity> Reserve()
        {
            var matchComponent = Match<TEntity>.ReserveBase();
            // Pooled instances are reused, so the game-over flag is reset on reserve as well as on
            // release.
            matchComponent.mGameOverEventIssued = false;

            return matchComponent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            base.OnPoolObjectReleased();

            this.mTeams.Clear();
            this.mActiveTeams.Clear();
            this.mGameOverEventIssued = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddTeam(Entity<TEntity> team)
        {
            // Teams past kMaxTeams are dropped silently, so they are never tracked as active.
            if (this.mTeams.Count >= kMaxTeams)
            {
                return;
            }

            this.mTeams.Add(team);
            this.mActiveTeams.Add(team);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandleTeamElimination(Entity<TEntity> team)
        {
            this.mActiveTeams.Remove(team);
            return;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Entity<TEntity> GetVictoriousTeam()
        {
            // A winner exists only when exactly one team is still active. No active teams, or
            // several, returns default.
            if (this.mActiveTeams.Count != 1)
            {
                return default;
            }

            return this.mActiveTeams[0];
        }

        /// <summary>
        /// Returns whether this match was a 1v1 match
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsSinglePlayerGame()
        {
            // Counts flagged players across all teams. The match counts as 1v1 only when exactly
            // two match, and HasAnyFlags means either flag is enough.
            Collection<Player> players = new Collection<Player>();
            foreach (Entity<TEntity> teamEntity in mTeams)
            {
                var teamComponent = teamEntity.Get<Team>();
                foreach (var player in teamComponent.Players)
                {
                    if (player.Prototype.TypeFlags.HasAnyFlags(PlayerFlags.IsPlayer | PlayerFlags.Active))
                    {
                        players.Add(player);
                    }
                }    
            }

            return players.Count == 2;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetChecksum()
        {
            var result = Checksum.kSeed;
            result = result.Accumulate(Match<TEntity>.kTypeChecksum);

            // Both lists are accumulated in order, so team order affects the checksum and must
            // stay deterministic.
            foreach (var team in this.mTeams)
            {
                result = result.Accumulate(team.GetChecksum());
            }

            foreach (var team in this.mActiveTeams)
            {
                result = result.Accumulate(team.GetChecksum());
            }

            result = result.Accumulate(this.mGameOverEventIssued.GetChecksum());

            return result;
        }
    }

    public class MatchProcessor : SimProcessorBase
    {
        private static readonly Name sMatchLabel = new Name(nameof(MatchProcessor) + ":" + nameof(Match<Sim>));

        private Entity<Sim> mMatchEntity;
        private EntityProcess<Sim, SimCreationPayload> mEntityProcess;
        private Real mDeltaTime;
        private GameOverRequest mGameOverRequest;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            this.mEntityProcess = entityProcess;

            var entity = entityProcess.CreateEntity(new EntityCreationData<Sim>(EntityPoolingGroup<Sim>.BattleSim))
                .Add(Match<Sim>.Reserve(), out this.mMatchEntity);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
        }

        /// <summary>
        /// Called from a team (via Barrack Producer) when a Commander is killed. Counted towards whole
        /// team elimination.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void EliminateCommander(EliminateCommanderEvent ev)
        {
            CommandHelper.DestroyEntity(ev.EliminatedEntity, 0);
        }

        /// <summary>
        /// Receives the GameOver event request.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RequestGameOverEventHandler(RequestGameOverEvent ev)
        {
            this.mGameOverRequest.Requested = true;

            // A default VictoriousTeam leaves any earlier winner in place; only Requested is set.
            if (ev.VictoriousTeam != default)
            {
                this.mGameOverRequest.WinningTeam = ev.VictoriousTeam;
                this.mGameOverRequest.HasWinningTeam = true;
            }
        }

        /// <summary>
        /// Receives the GameOver event.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GameOverEventHandler(GameOverEvent ev)
        {
            var refTeamMatch = this.mMatchEntity.Get<Match<Sim>>();
            if (refTeamMatch.GameOverEventIssued == false)
            {
                refTeamMatch.GameOverEventIssued = true;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TeamEliminatedEventHandler(TeamEliminatedEvent<Sim> ev)
        {
            this.mMatchEntity.Get<Match<Sim>>().HandleTeamElimination(ev.TeamEntity);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TeamCreatedEventHandler(TeamCreatedEvent<Sim> ev)
        {
            this.mMatchEntity.Get<Match<Sim>>().AddTeam(ev.Team);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CommanderQuitEventHandler(CommanderQuitEvent<Sim> ev)
        {
            // An invalid commander, or one that is already dead, is ignored so it cannot be
            // eliminated twice.
            if (!ev.CommanderEntity.IsValid || !ev.CommanderEntity.IsAlive)
            {
                return;
            }
            
            var playerComponent = ev.PlayerEntity.Get<Player>();
            // Both the quitting player's entry and the commander's match player are marked
            // inactive before elimination is posted.
            playerComponent.Prototype.TypeFlags.SetFlag(PlayerFlags.Active, false);

            var commanderPlayerComponent = ev.CommanderEntity.Get<PlayerSlot>();
            commanderPlayerComponent.MatchPlayer.Prototype.TypeFlags.SetFlag(PlayerFlags.Active, false);
            
            // Elimination goes through a posted event rather than a direct call, so it passes
            // through the event system.
            this.mMatchEntity.Post(ev.CommanderEntity.ToEvent(new EliminateCommanderEvent(ev.CommanderEntity)));
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SimLifetimeStageEventHandler(SimLifetimeStageEvent ev)
        {
        }
    }
}
