using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Services;
using Carbon.Simulation.Data;
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    [SystemBinding("/root/sim/processors")]
    public sealed class TeamProcessor : SimProcessorBase, IUse<TeamMap>
    {
        private static readonly Name sTeamName = Name.Reserve("TeamName");

        private TeamMap mTeamMap;

        private EntityProcess<Sim, SimCreationPayload> mEntityProcess;

        private bool mHandlersInitialized;

        private readonly SimRequirementValidator mRequirementValidator;

        private readonly GameModeAttributes mGameModeAttributes;

        private readonly Action<Entity<Sim>, IConsistencyRecord> mProcessTeamsDelegate;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            mEntityProcess = entityProcess;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            RemoveHandlers();

            mProcessComponentCollection.Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RemoveHandlers()
        {
            mEntityProcess.Entity.DeregisterEvents<CommanderJoinedTeamEvent<Sim>>(CommanderJoinedTeamEventHandler);
            mEntityProcess.Entity.DeregisterEvents<CommanderEliminatedEvent<Sim>>(CommanderEliminatedEventHandler);
            mEntityProcess.Entity.DeregisterEvents<GameOverEvent>(GameOverEventHandler);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            // Handlers are registered only on the first frame where requirements hold, and teams
            // are processed only on such frames.
            if (!mRequirementValidator.ValidateRequirements(mEntityProcess.Entity))
            {
                return;
            }

            if (!mHandlersInitialized)
            {
                mEntityProcess.Entity.RegisterEvents<CommanderJoinedTeamEvent<Sim>>(CommanderJoinedTeamEventHandler);
                mEntityProcess.Entity.RegisterEvents<CommanderEliminatedEvent<Sim>>(CommanderEliminatedEventHandler);
                mEntityProcess.Entity.RegisterEvents<GameOverEvent>(GameOverEventHandler);

                mHandlersInitialized = true;
            }

            mEntityProcess.Root.DoJobBatched(mEntityProcess.Entity.DB.Resolve(TeamCollection.GetComponentID<Sim>()), mProcessTeamsDelegate);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessTeams(Entity<Sim> entity, IConsistencyRecord consistencyRecord)
        {
            if (!entity.TryGetComponent<Team<Sim>>(out var team))
            {
                return;
            }

            if (team == null)
            {
                return;
            }

            // An active team with no active commanders is eliminated and is not checked for
            // victory in the same frame.
            if (team.CurrentParticipationStatus == ParticipationStatus.Active && team.CommanderCount == 0)
            {
                team.CurrentParticipationStatus = ParticipationStatus.Eliminated;
                return;
            }

            var gameInformationMemberComponent = mEntityProcess.Entity.GetComponent<GlobalEntitiesContainer>();

            if (team.CurrentParticipationStatus == ParticipationStatus.Active)
            {
                // Listeners may set Value to true to declare victory; it stays false unless some
                // listener changes it.
                ModificationIntent<Sim, TeamVictoryProgressEvent, bool> minIntent = new ModificationIntent<Sim, TeamVictoryProgressEvent, bool>()
                {
                    Value = false
                };

                var teamVictoryProgressEvent = TeamVictoryProgressEvent.Create(gameInformationMemberComponent.Game, team.Commander, minIntent);
                gameInformationMemberComponent.Game.FireEvent(teamVictoryProgressEvent);

                if (minIntent.Value)
                {
                    // Game over names this team as winner, and GameOverEventHandler then marks
                    // every other team as lost.
                    mEntityProcess.Entity.FireEvent(GameOverEvent.Create(mEntityProcess.Entity, TeamProgressTracker<Sim>.ComponentID, team.ID));
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CommanderEliminatedEventHandler(CommanderEliminatedEvent<Sim> ev)
        {
            var team = ev.Commander.GetComponent<Team<Sim>>();

            // A team that is already eliminated is not asked about survival again.
            if (team.CurrentParticipationStatus == ParticipationStatus.Eliminated)
            {
                return;
            }

            var gameInformationMemberComponent = mEntityProcess.Entity.GetComponent<GlobalEntitiesContainer>();

            ModificationIntent<Sim, TeamSurvivalEvent, bool> minIntent = new ModificationIntent<Sim, TeamSurvivalEvent, bool>()
            {
                Value = false
            };

            var teamSurvivalEvent = TeamSurvivalEvent.Create(gameInformationMemberComponent.Game, team.Commander, minIntent);
            gameInformationMemberComponent.Game.FireEvent(teamSurvivalEvent);

            // A listener that sets Value to true keeps the team in play.
            if (minIntent.Value)
            {
                return;
            }

            team.CurrentParticipationStatus = ParticipationStatus.Eliminated;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CommanderJoinedTeamEventHandler(CommanderJoinedTeamEvent<Sim> ev)
        {
            //Do Nothing.
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GameOverEventHandler(GameOverEvent ev)
        {
            var gameOverEventTeam = ev.TeamParticipant;
            // A game over event without a team participant changes no statuses.
            if (gameOverEventTeam == default(SubjectID<Sim, TeamCollection>))
            {
                return;
            }

            foreach (var teamEntity in mTeamMap.Map.Values)
            {
                var team = teamEntity.IsNull() ? null : teamEntity.GetRef<Sim>().Resolve(mEntityProcess.Transaction, WeakTeam<Sim>.Label).Lookup(mEntityProcess.Transaction);
                if (team == null)
                {
                    continue;
                }

                // Exactly the named team is marked Won; every other resolvable team is marked
                // Lost.
                var newParticipationStatus = team.ID == gameOverEventTeam ? ParticipationStatus.Won : ParticipationStatus.Lost;
                team.CurrentParticipationStatus = newParticipationStatus;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Entity<Sim> CreateNewTeam(TeamAttributes team)
        {
            var newTeam = mEntityProcess.CreateEntity(team.SimBlueprintName);

            if (team.CopyMinorGameObjectives)
            {
                // Minor game objective components of the owning entity are copied as component
                // types onto the new team.
                foreach (var minorGameObjective in mEntityProcess.Entity.Transaction.Inspect(mEntityProcess.Entity.ID).ResolveView(Entity<Sim>.MinorGameObjectiveVirtualCID))
                {
                    newTeam.AddComponent(minorGameObjective.GetDataType());
                }
            }

            newTeam.AddComponent<Team<Sim>>();

            newTeam.GetComponent<Team<Sim>>().Attributes = team;

            return newTeam;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<TeamMap>.Bind(TeamMap service)
        {
            mTeamMap = service;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<TeamMap>.Unbind(TeamMap service)
        {
            mTeamMap = null;
        }
    }
}
