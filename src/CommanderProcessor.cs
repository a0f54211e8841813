using System;
using System.Linq;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Diagnostics;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Network;
using Carbon.Core.Services;
using Carbon.Simulation.Data;
using Carbon.Simulation.Merge;
using Carbon.Scripting.Lua;

namespace Carbon.Simulation
{
    /// <summary>
    /// Decides when commanders and teams are eliminated, based on whether each commander still
    /// holds flagship entities. Elimination events go through a broadcaster on the team entity
    /// group.
    /// </summary>
    public class CommanderProcessor : SimProcessorBase, IUse<TeamMap>
    {
        private static readonly Name sCommanderLabel = new Name("Commander");

        private GameModeAttributes mGameModeAttributes;

        private EntityProcess<Sim, SimCreationPayload> mEntityProcess;

        private SimRequirementValidator mRequirementValidator;

        private TeamMap mTeamMap;

        private readonly Action<Entity<Sim>, IConsistencyRecord> mProcessCommandersDelegate;

        private bool HandlersInitialized { get; set; }

        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            mGameModeAttributes = ServiceLocator.Instance.GetService<IGameAttributeProvider>().GetGameModeAttributes();
            mEntityProcess = entityProcess;
            mRequirementValidator = new SimRequirementValidator(mEntityProcess, Session);
            mEventBroadcaster = Session.EventSystem.CreateBroadcaster(Sim.TeamEntityGroup);

            // The flag makes a repeated OnInitialize register the handlers only once.
            // RemoveHandlers clears it so a later OnInitialize registers them again.
            if (!HandlersInitialized)
            {
                entityProcess.Entities.CommanderModified.AddHandler(mProcessCommandersDelegate);

                Session.EventSystem.RegisterEvent<ModifyRosterEvent>(Sim.SimulationStage, ModifyRosterEventHandler);
                Session.EventSystem.RegisterEvent<EntityLifetimeStageEvent<Sim>>(Sim.SimulationStage, EntityLifetimeStageEventHandler);
                Session.EventSystem.RegisterEvent<CommanderOwnershipChangedEvent<Sim>>(Sim.SimulationStage, CommanderOwnershipChangedEventHandler);
                Session.EventSystem.RegisterEvent<GameOverEvent>(Sim.SimulationStage, GameOverEventHandler);

                HandlersInitialized = true;
            }
        }

        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            Clear();
            RemoveHandlers();
        }

        private void RemoveHandlers()
        {
            mEntityProcess.Entities.CommanderModified.RemoveHandler(mProcessCommandersDelegate);

            // Events are unregistered in the reverse of their registration order.
            if (HandlersInitialized)
            {
                Session.EventSystem.UnregisterEvent<GameOverEvent>(GameOverEventHandler);
                Session.EventSystem.UnregisterEvent<CommanderOwnershipChangedEvent<Sim>>(CommanderOwnershipChangedEventHandler);
                Session.EventSystem.UnregisterEvent<EntityLifetimeStageEvent<Sim>>(EntityLifetimeStageEventHandler);
                Session.EventSystem.UnregisterEvent<ModifyRosterEvent>(ModifyRosterEventHandler);

                HandlersInitialized = false;
            }
        }

        /// <summary>
        /// Only commanders whose world is behind their MinWorld are reprocessed in this pass.
        /// </summary>
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            foreach (var commanderEntity in entityProcess.Entities.GetEntitiesWithComponent<Commander<Sim>>())
            {
                if (commanderEntity.World < Commander<Sim>.Get(commanderEntity).MinWorld)
                    process(commanderEntity, consistencyRecord);
            }
        }

        private void ProcessCommanders(Entity<Sim> entity, IConsistencyRecord consistencyRecord)
        {
            process(entity, consistencyRecord);
        }

        /// <summary>
        /// A team stays in play while more than one commander holds flagships, or exactly one does
        /// and the mode lets commanderless teams play. Otherwise every commander not yet eliminated
        /// on the team is stamped with this world, including one that still holds flagships.
        /// </summary>
        private void CheckTeamElimination(TeamAttributes teamAttributes, GameModeAttributes gameModeAttributes, IEventBroadcaster broadcaster)
        {
            var commanderCount = 0;
            var remainingTeamCommanders = new Collection<Entity<Sim>>();

            foreach (var commander in teamAttributes.Commanders)
            {
                //  commanders must have flagship entities to be considered in the game

                if (!TeamOrCommanderHaveFlagshipEntities(commander.Commander))
                    continue;

                remainingTeamCommanders.Add(commander.Entity);
            }

            commanderCount = remainingTeamCommanders.Count;

            if (commanderCount > 1 || (commanderCount == 1 && gameModeAttributes.CommanderlessTeamsCanPlay))
                return;

            foreach (var commander in teamAttributes.Commanders)
            {
                // An already eliminated commander keeps its first elimination world and gets no
                // second event.
                if (commander.Commander.EliminatedOnWorld > Sim.kInvalidWorld)
                    continue;

                commander.Commander.EliminatedOnWorld = World;

                broadcaster.GetEvent<CommanderWasEliminatedEvent>().Post(ev =>
                {
                    ev.entity = commander.Commander.Entity;
                    ev.eliminatedOnWorld = World;
                });
            }

            // When exactly one commander still holds flagships, the commanders are eliminated but
            // no team event is posted. The team event needs all of them to be without flagships.
            if (commanderCount <= 0)
                broadcaster.GetEvent<TeamWasEliminatedEvent>().Post(ev => ev.team = teamAttributes.Team);
        }

        private void CheckCommanderElimination(Entity<Sim> commanderEntity, Commander<Sim> commander, GameModeAttributes gameModeAttributes, IEventBroadcaster broadcaster)
        {
            // Elimination is recorded once; later flagship losses leave the stored world
            // unchanged.
            if (commander.EliminatedOnWorld > Sim.kInvalidWorld)
                return;

            if (TeamOrCommanderHaveFlagshipEntities(commander))
                return;

            commander.EliminatedOnWorld = World;
            broadcaster.GetEvent<CommanderWasEliminatedEvent>().Post(ev =>
            {
                ev.entity = commanderEntity;
                ev.eliminatedOnWorld = World;
            });
        }

        /// <summary>
        /// Returns false, and removes nothing, when the entity has no Commander component or the
        /// team map has no entry for it. Prestige mode judges the whole team; other modes judge
        /// only this commander.
        /// </summary>
        public bool RemoveEntityFromFlagshipEntities(Entity<Sim> commanderEntity, Entity<Sim> entity, GameModeAttributes gameModeAttributes,
            IEventBroadcaster broadcaster)
        {
            Commander<Sim> commander;

            // find, remove, and post elimination events for team or its commander
            if (commanderEntity.TryGetComponent(out commander) && mTeamMap.TryGet(commanderEntity, out TeamAttributes teamAttributes))
            {
                commander.FlagshipEntities.Remove(entity);
                if (gameModeAttributes.GameMode == ePreset.kPrestige)
                    CheckTeamElimination(teamAttributes, gameModeAttributes, broadcaster);
                else
                    CheckCommanderElimination(commanderEntity, commander, gameModeAttributes, broadcaster);

                return true;
            }

            return false;
        }

        /// <summary>
        /// A commander entity is never added to its own flagship list. In prestige mode only
        /// commanders carrying the "Commander" label accept flagships.
        /// </summary>
        public static void AddEntityToFlagshipEntities(Entity<Sim> commanderEntity, Entity<Sim> entity, GameModeAttributes gameModeAttributes,
            RequirementValidator<Sim> requirementValidator)
        {
            // add flagship when initializing commander for flagship relays
            if (ConvertRelayToFlagshipSpecialCaseCheck(entity, commanderEntity, requirementValidator) && commanderEntity != entity)
            {
                // Case for prestige to check for entity having the commander label
                if (gameModeAttributes.GameMode == ePreset.kPrestige && !commanderEntity.HasLabel(sCommanderLabel))
                    return;

                Commander<Sim>.Get(commanderEntity).FlagshipEntities.Add(entity);
            }
        }

        /// <summary>
        /// The handler returns silently for an unknown network ID, failed requirements or a missing
        /// creation signature.
        /// </summary>
        private void ModifyRosterEventHandler(ModifyRosterEvent ev)
        {
            var entity = mEntityManager.GetByNetworkID(ev.EntityID);
            if (entity == null)
                return;

            if (!Session.EventManager.TryValidateRequirements(entity, ev.Requirements, mRequirementValidator))
                return;

            var signature = entity.Process.Store.GetPayload<SimCreationPayload>(entity.GetIndex())?.Signature;
            if (signature == null)
                return;

            var team = signature.Team;
            // A single restock blueprint change anywhere in the delta resets every timer when the
            // signature is reloaded.
            var resetAllTimers = ev.Delta.Any(removal => removal.SignatureEntry is EntryBlueprintChange b && b.IsRestockChange);

            // The process is reassigned before the signature is loaded onto the entity.
            entity.Process = mEntityProcess;

            mEntityManager.LoadSignatureOntoEntity(entity, signature, resetAllTimers);

            if (resetAllTimers)
                team.InventoryManager.OnResetAllTimersEvent(entity);

            team.InventoryManager.OnEntityInventoriesModified(entity, ev.TransferSquadMemberProperties);

            // Reset to the latest world
            entity.World = World;
        }

        /// <summary>
        /// When a buildable commander entity reaches this stage, every team except its own
        /// re-checks its team-specific inventory against it.
        /// </summary>
        private void EntityLifetimeStageEventHandler(EntityLifetimeStageEvent<Sim> ev)
        {
            if (!ev.IsBuildable)
                return;

            if (!Commander<Sim>.HasComponent(ev.Entity))
                return;

            if (!mTeamMap.TryGet(ev.Entity, out var targetTeam))
                return;

            foreach (var team in mTeams.Raw)
            {
                if (team == targetTeam)
                    continue;

                team.InventoryManager.CheckTeamSpecificInventory(ev.Entity);
            }
        }

        private void CommanderOwnershipChangedEventHandler(CommanderOwnershipChangedEvent<Sim> ev)
        {
            mEventBroadcaster.GetEvent<FleetUpdatedEvent>().Post(e =>
            {
                e.oldCommanderEntity = ev.oldCommanderEntity;
                e.newCommanderEntity = ev.newCommanderEntity;
            });
        }

        private void GameOverEventHandler(GameOverEvent ev)
        {
            // Only a victory ends the remaining commanders; other game-over events are ignored
            // here.
            if (!ev.isVictory)
                return;

            EliminateRemainingCommanders();

        }

        private void EliminateRemainingCommanders()
        {
            foreach (var team in mTeams.Raw)
            {
                foreach (var commanderAttributes in team.Commanders)
                {
                    // Commanders with a positive elimination world are skipped.
                    if (commanderAttributes.Commander.EliminatedOnWorld > 0)
                        continue;

                    EliminateActiveCommander(commanderAttributes.Entity);
                }
            }
        }

        private void EliminateActiveCommander(Entity<Sim> entity)
        {
            if (!Commander<Sim>.HasComponent(entity))
                return;

            EliminateCommander(entity, Commander<Sim>.Get(entity), Session.EventSystem.CreateBroadcaster(Sim.TeamEntityGroup));
        }

        /// <summary>
        /// Eliminations caused by game over are stamped with world 0 rather than the current world.
        /// </summary>
        private static void EliminateCommander(Entity<Sim> entity, Commander<Sim> commander, IEventBroadcaster broadcaster)
        {
            commander.EliminatedOnWorld = 0;

            var ev = broadcaster.GetEvent<CommanderWasEliminatedEvent>();
            ev.entity = entity;
            ev.eliminatedOnWorld = 0;
            ev.Post();
        }

        /// <summary>
        /// Only this commander's own flagship list is counted.
        /// </summary>
        private bool TeamOrCommanderHaveFlagshipEntities(Commander<Sim> commander)
        {
            return commander.FlagshipEntities.Count > 0;
        }

        void IUse<TeamMap>.Bind(TeamMap service)
        {
            mTeamMap = service;
        }

        void IUse<TeamMap>.Unbind(TeamMap service)
        {
            mTeamMap = null;
        }
    }
}
