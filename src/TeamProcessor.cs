/*
 * Tracks team participation in two steps. A CommanderEliminatedEvent removes the commander from
 * its team's active commanders, with the team found in the bound TeamMap by the commander's team
 * attributes. Each tick, a pass over every entity with a Team component marks any active team with
 * no active commanders as Eliminated and posts TeamEliminatedEvent. Because the two steps are
 * split, a team emptied by an event is eliminated only on a later DoProcess pass. The status
 * change makes later passes skip the team, so the event is not posted again.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Services;
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// Keeps the teams' participation: an eliminated commander leaves its team's active
    /// commanders, and an active team with no active commanders left is eliminated.
    /// </summary>
    [SystemBinding("/root/sim/processors")]
    public sealed class TeamProcessor : SimProcessorBase, IUse<TeamMap>
    {
        /// <summary>
        /// Maps team attributes to team entities. It is set by Bind and cleared to null by Unbind,
        /// and the elimination handler reads it.
        /// </summary>
        private TeamMap mTeamMap;

        private EntityProcess<Sim, SimCreationPayload> mEntityProcess;

        /// <summary>
        /// Cached once, so every DoProcess pass hands the query the same delegate rather than
        /// converting the method group again.
        /// </summary>
        private readonly Action<Entity<Sim>, IConsistencyRecord> mProcessTeamsDelegate;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TeamProcessor()
            : base(SimProfilerCategory.Commander, nameof(TeamProcessor))
        {
            mProcessTeamsDelegate = ProcessTeams;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // Cached because ProcessTeams and the handlers receive no process parameter, and
            // RemoveHandlers must unregister from this same process.
            mEntityProcess = entityProcess;
            entityProcess.AddHandler<CommanderJoinedTeamEvent<Sim>>(CommanderJoinedTeamEventHandler);
            entityProcess.AddHandler<CommanderEliminatedEvent<Sim>>(CommanderEliminatedEventHandler);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // Handlers are removed before the reference is cleared, because RemoveHandlers reaches
            // the process through mEntityProcess.
            RemoveHandlers();
            mEntityProcess = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RemoveHandlers()
        {
            mEntityProcess.RemoveHandler<CommanderJoinedTeamEvent<Sim>>(CommanderJoinedTeamEventHandler);
            mEntityProcess.RemoveHandler<CommanderEliminatedEvent<Sim>>(CommanderEliminatedEventHandler);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            entityProcess.EntitySystem.Query().HasAll<Team<Sim>>().Do(mProcessTeamsDelegate, consistencyRecord);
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

            // An active team with no active commanders is eliminated.
            if (team.CurrentParticipationStatus == ParticipationStatus.Active && team.CommanderCount == 0)
            {
                team.CurrentParticipationStatus = ParticipationStatus.Eliminated;
                // The status is set before posting, so this team fails the Active check on every
                // later pass.
                mEntityProcess.Post(TeamEliminatedEvent<Sim>.GetEvent(entity, team.Attributes));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CommanderEliminatedEventHandler(CommanderEliminatedEvent<Sim> ev)
        {
            var commander = ev.EliminatedCommander;
            // Ignores a commander that has no Commander component, has no team, or whose team is
            // missing from the map.
            if (!commander.TryGetComponent<Commander<Sim>>(out var commanderComponent) || commanderComponent.Team == null || !mTeamMap.ContainsKey(commanderComponent.Team))
            {
                return;
            }

            var team = mTeamMap[commanderComponent.Team].GetComponent<Team<Sim>>();

            // An eliminated team has no active commanders left, so removing the commander again
            // would trip the debug check in HandleCommanderElimination.
            if (team.CurrentParticipationStatus == ParticipationStatus.Eliminated)
            {
                return;
            }

            // The team stays in play while it has active commanders; the next pass eliminates a
            // team that has none left.
            team.HandleCommanderElimination(commander);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CommanderJoinedTeamEventHandler(CommanderJoinedTeamEvent<Sim> ev)
        {
            //Do Nothing.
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
