using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Services;

namespace Carbon.Simulation
{
    /// <summary>
    /// Decides when commanders are eliminated, based on whether each commander still holds
    /// flagship entities. Elimination is posted as CommanderEliminatedEvent on the entity process;
    /// TeamProcessor takes the commander off its team and eliminates a team left without
    /// commanders.
    /// </summary>
    public class CommanderProcessor : SimProcessorBase, IUse<TeamMap>
    {
        private EntityProcess<Sim, SimCreationPayload> mEntityProcess;

        private TeamMap mTeamMap;

        private bool HandlersInitialized { get; set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CommanderProcessor()
            : base(SimProfilerCategory.Commander, nameof(CommanderProcessor))
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            mEntityProcess = entityProcess;

            // The flag makes a repeated OnInitialize register the handlers only once.
            // RemoveHandlers clears it so a later OnInitialize registers them again.
            if (!HandlersInitialized)
            {
                entityProcess.AddHandler<GameOverEvent>(GameOverEventHandler);

                HandlersInitialized = true;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            RemoveHandlers();
            mEntityProcess = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RemoveHandlers()
        {
            if (HandlersInitialized)
            {
                mEntityProcess.RemoveHandler<GameOverEvent>(GameOverEventHandler);

                HandlersInitialized = false;
            }
        }

        /// <summary>
        /// Commanders are judged when they lose a flagship (RemoveEntityFromFlagshipEntities) and
        /// on game over; nothing is left to do per frame.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CheckCommanderElimination(Entity<Sim> commanderEntity, Commander<Sim> commander)
        {
            // Elimination is recorded once; later flagship losses leave the commander's status
            // unchanged.
            if (commander.CurrentParticipationStatus == ParticipationStatus.Eliminated)
                return;

            if (TeamOrCommanderHaveFlagshipEntities(commander))
                return;

            commander.CurrentParticipationStatus = ParticipationStatus.Eliminated;
            mEntityProcess.Post(CommanderEliminatedEvent<Sim>.GetEvent(commanderEntity));
        }

        /// <summary>
        /// Returns false, and removes nothing, when the entity has no Commander component or the
        /// team map has no entry for its team. The commander is judged on its own flagships.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool RemoveEntityFromFlagshipEntities(Entity<Sim> commanderEntity, Entity<Sim> entity)
        {
            Commander<Sim> commander;

            // find, remove, and post elimination events for its commander
            if (commanderEntity.TryGetComponent(out commander) && commander.Team != null && mTeamMap.ContainsKey(commander.Team))
            {
                commander.FlagshipEntities.Remove(entity);
                CheckCommanderElimination(commanderEntity, commander);

                return true;
            }

            return false;
        }

        /// <summary>
        /// A commander entity is never added to its own flagship list.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void AddEntityToFlagshipEntities(Entity<Sim> commanderEntity, Entity<Sim> entity)
        {
            if (commanderEntity != entity)
            {
                commanderEntity.GetComponent<Commander<Sim>>().FlagshipEntities.Add(entity);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GameOverEventHandler(GameOverEvent ev)
        {
            // Only a victory ends the remaining commanders; other game-over events are ignored
            // here.
            if (!ev.VictoriousEntity.IsValid)
                return;

            EliminateRemainingCommanders();

        }

        /// <summary>
        /// The team's active commanders are copied first, since TeamProcessor takes each
        /// eliminated commander off that list while the event is handled.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void EliminateRemainingCommanders()
        {
            foreach (var team in mTeamMap)
            {
                foreach (var commanderEntity in team.Value.GetComponent<Team<Sim>>().ActiveCommanders.ToArray())
                {
                    // Commanders already eliminated are skipped.
                    if (commanderEntity.TryGetComponent(out Commander<Sim> commander) && commander.CurrentParticipationStatus == ParticipationStatus.Eliminated)
                        continue;

                    EliminateActiveCommander(commanderEntity);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void EliminateActiveCommander(Entity<Sim> entity)
        {
            if (!entity.Has<Commander<Sim>>())
                return;

            EliminateCommander(entity, entity.GetComponent<Commander<Sim>>());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void EliminateCommander(Entity<Sim> entity, Commander<Sim> commander)
        {
            commander.CurrentParticipationStatus = ParticipationStatus.Eliminated;

            mEntityProcess.Post(CommanderEliminatedEvent<Sim>.GetEvent(entity));
        }

        /// <summary>
        /// Only this commander's own flagship list is counted.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool TeamOrCommanderHaveFlagshipEntities(Commander<Sim> commander)
        {
            return commander.FlagshipEntities.Count > 0;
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
