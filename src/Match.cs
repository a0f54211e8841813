namespace Carbon.Simulation
{
    using Carbon.Core;
    using Carbon.Core.Checksumming;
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

        /// <summary>
        /// Tells a match's checksum apart from other components'; worked out from the type's name,
        /// so every peer gets the same value.
        /// </summary>
        private static readonly int kTypeChecksum = ComputeTypeChecksum();

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int ComputeTypeChecksum()
        {
            int checksum = StableChecksumComputer.kSeed;
            foreach (char character in typeof(Match<TEntity>).FullName)
            {
                checksum = Checksum32.Compute(character, checksum);
            }
            return checksum;
        }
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
        public static new Match<TEntity> Reserve()
        {
            var matchComponent = PooledComponentBase<TEntity, Match<TEntity>>.Reserve();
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
            // Counts the players (the teams' active commanders) across all teams. The match
            // counts as 1v1 only when exactly two play.
            Collection<Entity<TEntity>> players = new Collection<Entity<TEntity>>();
            foreach (Entity<TEntity> teamEntity in mTeams)
            {
                var teamComponent = teamEntity.Get<Team<TEntity>>();
                foreach (var player in teamComponent.ActiveCommanders)
                {
                    players.Add(player);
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

    /// <summary>
    /// Keeps the match: an entity holding the Match component follows the teams created and
    /// eliminated, takes the game-over request into the simulation's GameOverRequest and turns a
    /// commander's quit into its elimination.
    /// </summary>
    public class MatchProcessor : SimProcessorBase
    {
        private static readonly Name sMatchLabel = new Name(nameof(MatchProcessor) + ":" + nameof(Match<Sim>));

        private Entity<Sim> mMatchEntity;
        private EntityProcess<Sim, SimCreationPayload> mEntityProcess;
        private Real mDeltaTime;
        private GameOverRequest mGameOverRequest;

        /// <summary>
        /// The seconds the match waits, once one team is left, before it names the victor.
        /// </summary>
        private static readonly Real kGameOverDelay = Real.One;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public MatchProcessor()
            : base(SimProfilerCategory.Other, nameof(MatchProcessor))
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            this.mEntityProcess = entityProcess;
            this.mDeltaTime = ((SimulationBase)entityProcess).Settings.DeltaTime;
            this.mGameOverRequest = ((Sim.Simulation)entityProcess).GameOverRequest;

            Match<Sim>.InitializePooledComponentID(entityProcess.EntitySystem, entityProcess.ComponentPools);
            this.mMatchEntity = entityProcess.EntitySystem.CreateEntity(sMatchLabel);
            this.mMatchEntity.Add(Match<Sim>.Reserve());

            entityProcess.AddHandler<EliminateCommanderEvent>(EliminateCommander);
            entityProcess.AddHandler<RequestGameOverEvent>(RequestGameOverEventHandler);
            entityProcess.AddHandler<GameOverEvent>(GameOverEventHandler);
            entityProcess.AddHandler<TeamEliminatedEvent<Sim>>(TeamEliminatedEventHandler);
            entityProcess.AddHandler<TeamCreatedEvent<Sim>>(TeamCreatedEventHandler);
            entityProcess.AddHandler<CommanderQuitEvent<Sim>>(CommanderQuitEventHandler);
            entityProcess.AddHandler<SimLifetimeStageEvent>(SimLifetimeStageEventHandler);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            entityProcess.RemoveHandler<EliminateCommanderEvent>(EliminateCommander);
            entityProcess.RemoveHandler<RequestGameOverEvent>(RequestGameOverEventHandler);
            entityProcess.RemoveHandler<GameOverEvent>(GameOverEventHandler);
            entityProcess.RemoveHandler<TeamEliminatedEvent<Sim>>(TeamEliminatedEventHandler);
            entityProcess.RemoveHandler<TeamCreatedEvent<Sim>>(TeamCreatedEventHandler);
            entityProcess.RemoveHandler<CommanderQuitEvent<Sim>>(CommanderQuitEventHandler);
            entityProcess.RemoveHandler<SimLifetimeStageEvent>(SimLifetimeStageEventHandler);
            Match<Sim>.ShutdownPooledComponentID();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            // A pending request counts its delay down each frame; then the game over is posted
            // once, naming the first of the request's commanders as victor.
            if (!this.mGameOverRequest.IsActive || this.mMatchEntity.Get<Match<Sim>>().GameOverEventIssued)
            {
                return;
            }

            this.mGameOverRequest.Delay -= this.mDeltaTime;
            if (this.mGameOverRequest.Delay <= Real.Zero)
            {
                this.mEntityProcess.Post(GameOverEvent.GetEvent(this.mGameOverRequest.CommanderRank));
            }
        }

        /// <summary>
        /// Called from a team (via Barrack Producer) when a Commander is killed. Counted towards whole
        /// team elimination.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void EliminateCommander(EliminateCommanderEvent ev)
        {
            // The commander leaves play: it is marked eliminated and its elimination is posted,
            // which its team counts (TeamProcessor). One already eliminated is left as it is.
            if (!ev.CommanderToEliminate.TryGetComponent(out Commander<Sim> commander) || commander.CurrentParticipationStatus == ParticipationStatus.Eliminated)
            {
                return;
            }

            commander.CurrentParticipationStatus = ParticipationStatus.Eliminated;
            this.mEntityProcess.Post(CommanderEliminatedEvent<Sim>.GetEvent(ev.CommanderToEliminate));
        }

        /// <summary>
        /// Receives the GameOver event request.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RequestGameOverEventHandler(RequestGameOverEvent ev)
        {
            // The request keeps the commander rank and the delay after which the victor is
            // evaluated; a later request replaces an earlier one.
            this.mGameOverRequest.Activate(ev.CommanderRank, ev.Delay);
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
            this.mMatchEntity.Get<Match<Sim>>().HandleTeamElimination(ev.EliminatedTeam);

            // With one team left the match requests game over, ranking that team's commanders.
            Entity<Sim> victoriousTeam = this.mMatchEntity.Get<Match<Sim>>().GetVictoriousTeam();
            if (victoriousTeam.IsValid)
            {
                this.mEntityProcess.Post(RequestGameOverEvent.GetEvent(victoriousTeam.Get<Team<Sim>>().ActiveCommanders, kGameOverDelay));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TeamCreatedEventHandler(TeamCreatedEvent<Sim> ev)
        {
            this.mMatchEntity.Get<Match<Sim>>().AddTeam(ev.NewTeam);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CommanderQuitEventHandler(CommanderQuitEvent<Sim> ev)
        {
            // An invalid commander, or one that is already dead, is ignored so it cannot be
            // eliminated twice.
            if (!ev.QuittingCommander.IsValid || !ev.QuittingCommander.IsAlive)
            {
                return;
            }
            
            // Elimination goes through a posted event rather than a direct call, so it passes
            // through the event system.
            this.mEntityProcess.Post(EliminateCommanderEvent.GetEvent(ev.QuittingCommander));
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SimLifetimeStageEventHandler(SimLifetimeStageEvent ev)
        {
        }
    }
}
