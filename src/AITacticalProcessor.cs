namespace Carbon.Simulation
{
    using AIGroupComponent = Carbon.Simulation.AIGroupComponent<Carbon.Simulation.Sim>;
    using AIGroupMemberComponent = Carbon.Simulation.AIGroupMemberComponent<Carbon.Simulation.Sim>;
    using Commander = Carbon.Simulation.Commander<Carbon.Simulation.Sim>;
    using Carbon.Core.Events;
    using Carbon.Core;
    using Carbon.Core.Collections;
    using Carbon.Core.Diagnostics;
    using Carbon.Core.Entities;
    using Carbon.Core.Map;
    using Carbon.Core.Numerics.Q64;
    using Carbon.Core.Pooling;
    using Carbon.Core.Services;
    using Carbon.Simulation.Data;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;

    /// <summary>AI General Combat Manager that manages the AI's combat units</summary>
    public partial class AITacticalProcessor : SimProcessorBase,
        IUse<GameAttributes>, IUse<ReporterService>, IUse<AIGroupService>, IUse<TeamMap>, IUse<RTSGameMap>
    {
        /// <summary>
        /// Sizing hints for teams and commanders per team. kMaxNumberOfCommanders is 8 * 8 = 64.
        /// </summary>
        private const int kExpectedMaxNumberOfTeams = 8;
        private const int kExpectedMaxNumberOfCommandersPerTeam = 8;
        private const int kMaxNumberOfCommanders = kExpectedMaxNumberOfTeams * kExpectedMaxNumberOfCommandersPerTeam;
        /// <summary>
        /// Starting capacity for the scratchpads that hold one wave's members. The collections can
        /// still grow past it.
        /// </summary>
        private const int kExpectedAttackWaveCount = 20;
        private const int kReturnToBaseWaveSize = 1;

        /// <summary>The collection of entities processed</summary>
        private EntityProcess<Sim, SimCreationPayload> mEntityProcess;

        /// <summary>The reporter service to report entity actions with.</summary>
        private ReporterService mReporterService;

        /// <summary>A service to fetch team maps with.</summary>
        private TeamMap mTeamMap;

        /// <summary>The game map</summary>
        private RTSGameMap mGameMap;

        /// <summary>The random number generator. This is seeded from the simulation to ensure determinism</summary>
        private readonly Carbon.Core.Numerics.Q64.Random mRandomRNG;

        /// <summary>The requirement validator</summary>
        private readonly SimRequirementValidator mRequirementValidator;

        /// <summary>A pool of attack wave datas.</summary>
        private readonly StackPool<AttackWave> mAttackWavePool;

        /// <summary>A pool of entity collections</summary>
        private readonly StackPool<Collection<Entity<Sim>>> mEntityCollectionPool;

        /// <summary>Scratchpad to hold AI group unit members.</summary>
        private Collection<Entity<Sim>> mAIGroupUnitMemberScratchpad;

        /// <summary>Scratchpad to hold return to base entities.</summary>
        private Collection<Entity<Sim>> mReturnToBaseScratchpad;

        /// <summary>A callback delegate for processing the general tactical manager</summary>
        private readonly Action<Entity<Sim>, IConsistencyRecord> mProcessTacticalManager;

        /// <summary>A callback delegate for processing AI groups</summary>
        private readonly Action<Entity<Sim>, IConsistencyRecord> mProcessAIGroups;

        /// <summary>A callback delegate for processing AI target priorities</summary>
        private readonly Action<Entity<Sim>, IConsistencyRecord> mProcessTeamTargets;

        /// <summary>A service to fetch the game attributes asset with.</summary>
        private GameAttributes mGameAttributes;

        void IUse<GameAttributes>.Bind(GameAttributes service) => mGameAttributes = service;

        void IUse<GameAttributes>.Unbind(GameAttributes service) => mGameAttributes = null;

        void IUse<ReporterService>.Bind(ReporterService service) => mReporterService = service;

        void IUse<ReporterService>.Unbind(ReporterService service) => mReporterService = null;

        /// <summary>A service to manage AI Groups with.</summary>
        private AIGroupService mAIGroupService;

        void IUse<AIGroupService>.Bind(AIGroupService service) => mAIGroupService = service;

        void IUse<AIGroupService>.Unbind(AIGroupService service) => mAIGroupService = null;

        void IUse<TeamMap>.Bind(TeamMap service) => mTeamMap = service;

        void IUse<TeamMap>.Unbind(TeamMap service) => mTeamMap = null;

        void IUse<RTSGameMap>.Bind(RTSGameMap service) => mGameMap = service;

        void IUse<RTSGameMap>.Unbind(RTSGameMap service) => mGameMap = null;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AITacticalProcessor()
            : base(SimProfilerCategory.AI, nameof(AITacticalProcessor))
        {
            mAttackWavePool = new StackPool<AttackWave>(() => new AttackWave(), kExpectedAttackWaveCount);
            mEntityCollectionPool = new StackPool<Collection<Entity<Sim>>>(() => new Collection<Entity<Sim>>(), kMaxNumberOfCommanders);
            mProcessTacticalManager = ProcessTacticalManager;
            mProcessAIGroups = ProcessAIGroups;
            mProcessTeamTargets = ProcessTeamTargets;
        }

        /// <summary>
        /// Fills the member scratchpad with the members of the commander's worker group (its
        /// workers: the members of its group that harvest).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FindWorkerGroupMembers(Entity<Sim> commanderEntity)
        {
            mAIGroupUnitMemberScratchpad.Clear();
            CommanderAIGroupComponent commanderGroups = commanderEntity.GetComponent<CommanderAIGroupComponent>();
            Entity<Sim> workerGroup = commanderGroups != null && commanderGroups.WorkerAIGroup.IsValid ? commanderGroups.WorkerAIGroup : commanderEntity;
            AIGroupComponent group = workerGroup.GetComponent<AIGroupComponent>();
            if (group == null)
            {
                return;
            }
            for (int i = 0; i < group.Members.Count; ++i)
            {
                mAIGroupUnitMemberScratchpad.Add(group.Members[i]);
            }
        }

        /// <summary>Initializes the instance</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // Base setup runs before this processor registers its own delegates and event
            // handlers.
            base.OnInitialize(entityProcess);

            // Store away the owner since we'll need it later.
            mEntityProcess = entityProcess;

            // Setup any entity delegates.
            this.Processes<Sim, AITacticalComponent>(mProcessTacticalManager);
            // The registration order here does not set the run order. DoProcess decides that.
            this.Processes<Sim, AIGroupComponent>(mProcessAIGroups);
            this.Processes<Sim, AITeamTargetsComponent>(mProcessTeamTargets);

            // Subscribe to events.
            entityProcess.OnEvent<TeamInitializationCompleteEvent>(TeamInitializationCompleteEventHandler);
            entityProcess.OnEvent<EntityLifetimeStageEvent<Sim>>(EntityLifetimeStageEventHandler);
            entityProcess.OnEvent<AIGroupCreatedEvent>(AIGroupCreatedEventHandler);
            entityProcess.OnEvent<AIModifyGroupMemberEvent<Sim>>(AIModifyGroupMemberEventHandler);
            entityProcess.OnEvent<GameOverEvent>(GameOverEventHandler);

            // Allocate the vessels that will be used to hold group members.
            mAIGroupUnitMemberScratchpad = new Collection<Entity<Sim>>(kExpectedAttackWaveCount);
            mReturnToBaseScratchpad = new Collection<Entity<Sim>>(kExpectedAttackWaveCount);
        }

        /// <summary>Shuts down the instance</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // Components are reset and priority lists cleared before the pools are released.
            CleanUpTacticalComponents();
            CleanUpAITeamTargetPriorities();

            // Release pooled vessels.
            mAttackWavePool.Release();
            mEntityCollectionPool.Release();

            // Both scratchpads are dropped here, so OnInitialize must allocate them again before
            // any further processing.
            mAIGroupUnitMemberScratchpad = null;
            mReturnToBaseScratchpad = null;

            // Don't forget base behavior.
            base.OnShutdown(entityProcess);
        }

        /// <summary>Called when the engine should process an entity.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            // Track profiling metrics.
            using (new ProfilingTimer(mReporterService?.Reporter, this, entityProcess?.Game, ProfilingTimer.ConditionalScopes.Profile))
            {
                // The tactical manager runs first so IsTeamDefending is current when target
                // priorities read it on the same tick. Groups run last, after targets are settled.
                RunProcess<AITacticalComponent>(mProcessTacticalManager, consistencyRecord);
                RunProcess<AITeamTargetsComponent>(mProcessTeamTargets, consistencyRecord);
                RunProcess<AIGroupComponent>(mProcessAIGroups, consistencyRecord);
            }
        }

        /// <summary>The general callback that processes every entity to manager the AI's teams</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessTacticalManager(Entity<Sim> entity, IConsistencyRecord consistencyRecord)
        {
            // The team entity must carry both AITacticalComponent and Team.
            var tacticalManager = entity.GetComponent<AITacticalComponent>();
            var team = entity.GetComponent<Team<Sim>>();

            // New waves are planned only while under the wave cap. Once the cap is reached, the
            // team only checks whether it can fall back.
            if (tacticalManager.LaunchedWaveCount < tacticalManager.MaxAttackWaves)
            {
                // If we aren't preparing an attack, check if we should be
                if (!IsTeamAttackReady(team))
                {
                    // Returning here also skips the defense-status update at the end of this
                    // method.
                    return;
                }

                if (ShouldDefendBase(entity))
                {
                    DetermineDefenseTarget(entity);
                    // Both map lookups are keyed by the team entity, so the team must already be
                    // registered in the team map.
                    ReturnToBase(mTeamMap.AIGroups[entity], mTeamMap.DefenseCommanders[entity]);
                }
                else
                {
                    DetermineAttackTarget(entity);
                    ChooseAttackWave(entity);
                }
            }
            else
            {
                if (!HasDefenders(entity))
                {
                    // Fall back to base when the current wave can no longer hold its attack.
                    if (CanTeamDefendBase(teamEntity: entity))
                    {
                        DetermineDefenseTarget(entity);
                        ReturnToBase(mTeamMap.AIGroups[entity], mTeamMap.DefenseCommanders[entity]);
                    }
                }
            }

            // This is true whenever the team has at least one assigned commander and game time has
            // reached 1.5.
            var newTeamDefenseStatus = ShouldWaveBegin(entity);
            // The event fires only on a change, so one transition produces exactly one event.
            if (tacticalManager.IsTeamDefending != newTeamDefenseStatus)
            {
                tacticalManager.IsTeamDefending = newTeamDefenseStatus;

                // A change to true reports Attack and a change to false reports Retreat.
                new AIWaveChangedEvent(team,
                        waveCount: tacticalManager.LaunchedWaveCount,
                        reason: tacticalManager.IsTeamDefending
                            ? AIWaveChangedEvent.WaveChangedReason.Attack
                            : AIWaveChangedEvent.WaveChangedReason.Retreat)
                    .Send(entity);
            }
        }

        /// <summary>Determines the target priorities for each attack wave.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessTeamTargets(Entity<Sim> entity, IConsistencyRecord consistencyRecord)
        {
            // A defending team keeps its last priority order until it stops defending.
            if (entity.GetComponent<AITacticalComponent>().IsTeamDefending)
            {
                return;
            }

            DetermineTeamTargetPriorities(entity);
        }

        /// <summary>Processes any AI commanders attached to the AI groups.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessAIGroups(Entity<Sim> entity, IConsistencyRecord consistencyRecord)
        {
            var aiGroups = entity.GetComponent<AIGroupComponent>();
            var attackWaves = aiGroups.AttackWaves;
            // Count is read on every pass, so waves added during the loop are also visited.
            for (int i = 0; i < attackWaves.Count; i++)
            {
                // The group is updated before IsGroupReady is read, so the flag reflects this
                // tick.
                aiGroups.UpdateGroup(entity, i);

                // If a group had finished up their attack we need to
                // find a new target and reset their state.
                if (aiGroups.IsGroupReady[i])
                {
                    // This can run once for each ready wave in the same tick. Only
                    // IsTeamAttackReady limits how many waves launch.
                    ChooseAttackWave(entity);
                }
            }
        }

        /// <summary>Launches a new attack wave</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LaunchAttackWave(Team<Sim> team, Target<Sim> target)
        {
            team.TacticalComponent.LaunchAttackWave(team, this.mReporterService?.Reporter);
        }

        /// <summary>Sends the AI defenders to the return to base waypoint.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SendDefenders(Team<Sim> team, Target<Sim> target)
        {
            team.TacticalComponent.SendDefenders(team, target, this.mReporterService?.Reporter);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RemoveReturnToBaseEntitiesFromAIGroups(AttackWave attackWave)
        {
            // Removal events go to the wave's defense commander, not to each member's own group.
            var entity = attackWave.AssignedDefenseCommander;

            // Iterate through each commander in the attack wave.
            foreach (var commanderEntity in attackWave.AssignedCommanders)
            {
                // This fills mAIGroupUnitMemberScratchpad for this commander. The loop below reads
                // it.
                FindWorkerGroupMembers(commanderEntity);

                // Cleared for each commander so members of the previous commander are never
                // removed here.
                mReturnToBaseScratchpad.Clear();
                var waitingForMovementAck = false;

                // Iterate through AI group members that were in the return to base targets.
                foreach (var returnToBaseGroupMember in mAIGroupUnitMemberScratchpad)
                {
                    if (returnToBaseGroupMember.HasComponent<AIGroupMemberComponent>())
                    {
                        // If any entity is still performing the orders then we want
                        // to wait until later to use the group members.
                        var activityComponent = returnToBaseGroupMember.GetComponent<ActivityComponent>();
                        if (activityComponent.HasActivityOfType<MovementActivity>())
                        {
                            // One member still moving holds back removal for every member of this
                            // commander.
                            waitingForMovementAck = true;
                            break;
                        }
                        else
                        {
                            // We are done using it at this point.
                            mReturnToBaseScratchpad.Add(returnToBaseGroupMember);
                        }
                    }
                }

                if (!waitingForMovementAck)
                {
                    for (int i = 0; i < mReturnToBaseScratchpad.Count; i++)
                    {
                        var member = mReturnToBaseScratchpad[i];
                        // Members reach this list only if they had an AIGroupMemberComponent and
                        // no movement activity.
                        entity.SendEvent(new AIModifyGroupMemberEvent<Sim>(member, AIModifyGroupMemberEvent<Sim>.ModificationType.Remove));
                    }
                }
            }
        }

        /// <summary>Determines the next attack wave to send</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ChooseAttackWave(Entity<Sim> entity)
        {
            var team = entity.GetComponent<Team<Sim>>();

            // Don't mix up attack waves. Only activate the next wave if the most recent one is ready.
            if (IsTeamAttackReady(team))
            {
                // The target passed in is the current wave's target. LaunchAttackWave itself does
                // not use it.
                LaunchAttackWave(team, mAIGroupService.GetCurrentAttackWave(team).Target);
            }
            else
            {
                TacticalManagementDiagnosticsUtility.LogChooseAttackWaveExit(mReporterService?.Reporter, team);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ShouldDefendBase(Entity<Sim> teamEntity)
        {
            var aiTacticalComponent = teamEntity.GetComponent<AITacticalComponent>();
            var rules = aiTacticalComponent.RetreatRules;
            var baseRetreatRule = aiTacticalComponent.BaseRetreatStyle;

            // Any single condition triggers a retreat when the Base rule is set. For example, with
            // RetreatHealthPercentage 0.4 and aggregate health 0.3, the team retreats even when no
            // time has passed.
            var shouldBaseRetreat =
                rules.HasFlag(AITacticalComponent.RetreatRule.Base) && // we have the option to
                        (   // one of the retreat conditions is true:
                            aiTacticalComponent.IsTeamAttackReady || // (1) attack readiness or
                            mTeamMap.GetTeamAggregateHealth(teamEntity.Key) <
                                    baseRetreatRule.RetreatHealthPercentage || // (2) health condition or
                            baseRetreatRule.RetreatTimeMilliseconds <=
                                    aiTacticalComponent.TimeSinceLastAttack); // (3) time condition

            if (shouldBaseRetreat)
            {
                return true;
            }

            return false;
        }

        /// <summary>Sees if a team can retreat or start retreating.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool CanTeamDefendBase(Entity<Sim> teamEntity)
        {
            var aiTacticalComponent = teamEntity.GetComponent<AITacticalComponent>();
            var rules = aiTacticalComponent.RetreatRules;
            var baseRetreatRule = aiTacticalComponent.BaseRetreatStyle;

            var team = teamEntity.GetComponent<Team<Sim>>();
            var currentWave = aiTacticalComponent.CurrentAttackWaveIndex;
            // unified aggregate health only for the wave - no weighted ratios
            var aggregateWaveHealth = mAIGroupService.GetAttackWaveHealthRatio(team, currentWave);
            // count number of wave attackers with non-normal status (all statuses except for normal)
            var numAttackersInFight = mAIGroupService.GetAttackWaveNumAttackersInFight(team, currentWave);
            // get the size of the wave
            var currentWaveSize = mAIGroupService.GetCurrentAttackWave(team).Size;
            // get percentage of wave that is currently in fight
            var percentInFight = (currentWaveSize == 0) ? 1 : numAttackersInFight / (float)currentWaveSize;

            // The size test floors the ratio. With PreparingAttackRatio 0.5 and DefaultWaveSize 5,
            // the limit is floor(2.5) = 2, so only a wave of 0 or 1 qualifies.
            return rules.HasFlag(AITacticalComponent.RetreatRule.Base) &&
                   (
                           (
                                currentWaveSize < Math.Floor(team.TacticalComponent.PreparingAttackRatio * team.TacticalComponent.DefaultWaveSize) ||
                                CanDefendBase(teamEntity)
                           ) &&
                           (
                                aggregateWaveHealth >= baseRetreatRule.RetreatHealthPercentage ||
                                (percentInFight >= 0 && percentInFight < (Real64)baseRetreatRule.RetreatWavePercentAlive)
                           )
                   );
        }

        /// <summary>Sees if a group is ready to return to its base.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool CanDefendBase(Entity<Sim> commander)
        {
            return false;
        }

        /// <summary>A reactionary return to base instruction for a specific entity.
        /// This can occur when an entity is being decimated.</summary>
        /// <param name="aiGroupEntity">The AI group entity.</param>
        /// <param name="commanderEntity">The commander entity.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReturnToBase(Entity<Sim> aiGroupEntity, Entity<Sim> commanderEntity)
        {
            // The commander must carry a Commander whose Team carries Team and
            // AITeamTargetsComponent.
            var teamEntity = mTeamMap[commanderEntity.GetComponent<Commander>().Team];
            var team = teamEntity.GetComponent<Team<Sim>>();

            // This fills mAIGroupUnitMemberScratchpad, which the nested loop below reads.
            FindWorkerGroupMembers(commanderEntity);

            var defenseTargets = teamEntity.GetComponent<AITeamTargetsComponent>().DefenseTargets;

            TacticalManagementDiagnosticsUtility.LogReturnToBaseStart(mReporterService?.Reporter, team);
            // Every member is handled once for each wave index. A member can therefore receive
            // several return orders in one call, one per wave that has targets.
            for (int attackWaveIndex = 0; attackWaveIndex < defenseTargets.Count; attackWaveIndex++)
            {
                TacticalManagementDiagnosticsUtility.LogReturnToBaseAttackWave(
                        reporter: mReporterService?.Reporter,
                        team: team,
                        attackWaveIndex: attackWaveIndex);
                var targets = defenseTargets[attackWaveIndex];

                for (int i = 0; i < mAIGroupUnitMemberScratchpad.Count; i++)
                {
                    var groupMember = mAIGroupUnitMemberScratchpad[i];

                    TacticalManagementDiagnosticsUtility.LogReturnToBaseActions(
                        reporter: mReporterService?.Reporter,
                        team: team,
                        attackWaveIndex: attackWaveIndex,
                        commanderEntity: commanderEntity,
                        targetsCount: targets.Count,
                        groupMemberEntity: groupMember);

                    if (targets.Count > 0)
                    {
                        // Only the last target in each wave's list is used.
                        var targetEntity = targets[targets.Count - 1];
                        ReturnToBaseEntity(aiGroupEntity, commanderEntity, groupMember, targetEntity);
                    }
                    else
                    {
                        TacticalManagementDiagnosticsUtility.LogReturnToBaseFailedNoTargets(
                            reporter: mReporterService?.Reporter,
                            team: team,
                            attackWaveIndex: attackWaveIndex,
                            commanderEntity: commanderEntity,
                            groupMemberEntity: groupMember);
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReturnToBaseEntity(Entity<Sim> groupEntity, Entity<Sim> commanderEntity, Entity<Sim> groupMember, Entity<Sim> targetEntity)
        {
            // Player-controlled members get a user return order with a cleared queue. AI members
            // leave their group and get a return task from their commander. Anything else just
            // leaves the group.
            if (groupMember.HasComponent<UserInputComponent>())
            {
                groupMember.SendEvent(new UserEntityReturnToBaseEvent(
                        orderingControls: groupMember.GetComponent<UserInputComponent>().ControlledBy,
                        entity: groupMember,
                        targetEntity: targetEntity,
                        clear: true,
                        addToFront: false));
            }
            else if (groupMember.HasComponent<AIGroupMemberComponent>())
            {
                groupEntity.SendEvent(new AIModifyGroupMemberEvent<Sim>(groupMember, AIModifyGroupMemberEvent<Sim>.ModificationType.Remove));
                if (commanderEntity.GetComponent<Commander>().Type ==
                    AICommanderAttributes.AIGroupType.WorkerGroup)
                {
                    // Worker groups are tracked through EntityTrackerComponent. Every other group
                    // type uses AIGroupMemberComponent.
                    commanderEntity.SendEvent(new ReturnToBaseTaskEvent<EntityTrackerComponent>(groupMember, targetEntity));
                }
                else
                {
                    commanderEntity.SendEvent(new ReturnToBaseTaskEvent<AIGroupMemberComponent>(groupMember, targetEntity));
                }
            }
            else
            {
                TacticalManagementDiagnosticsUtility.LogReturnToBaseActionsFallbackEntityIdle(
                    reporter: mReporterService?.Reporter,
                    team: mTeamMap[commanderEntity.GetComponent<Commander>().Team].GetComponent<Team<Sim>>(),
                    commanderEntity: commanderEntity,
                    groupMemberEntity: groupMember);
                groupEntity.SendEvent(new AIModifyGroupMemberEvent<Sim>(groupMember, AIModifyGroupMemberEvent<Sim>.ModificationType.Remove));
            }

            // If the entity isn't performing any return to base actions, isn't being
            // replaced, and has no activities, give them an attack move to set them idle.
            var activityComponent = groupMember.GetComponent<ActivityComponent>();

            // This check runs after the events above, so only members with no pending return, no
            // pending group change and no activities get the fallback attack move.
            if (!groupMember.HasComponent<AIReturnToBaseComponent>() &&
                    !groupMember.HasComponent<AIModifyGroupMemberMessageComponent<Sim>>() &&
                    activityComponent.Count == 0)
            {
                var position = targetEntity.GetComponent<PositionComponent>();
                if (mGameMap.IsPositionValid(position.Position))
                {
                    mGameAttributes.Simulation.OrderAttackMove(
                            groupMember,
                            position.Position.ToWorld(),
                            mReporterService?.Reporter);
                }
                else
                {
                    TacticalManagementDiagnosticsUtility.LogReturnToBaseActionsAttackMove(
                        reporter: mReporterService?.Reporter,
                        team: mTeamMap[commanderEntity.GetComponent<Commander>().Team].GetComponent<Team<Sim>>(),
                        commanderEntity: commanderEntity,
                        groupMemberEntity: groupMember,
                        attackMoveTarget: targetEntity);

                    // Get closest non-null, accessible area from target position to issue attack move command to
                    var closestValidPosition = mGameMap.FindClosestValidPosition(position.Position);

                    mGameAttributes.Simulation.OrderAttackMove(
                            groupMember,
                            closestValidPosition.ToWorld(),
                            mReporterService?.Reporter);
                }
            }
        }

        /// <summary>A helper method to determine a defense target for an attack wave.</summary>
        /// <param name="teamEntity">The AI team in question.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Target<Sim> DetermineDefenseTarget(Entity<Sim> teamEntity)
        {
            return mAIGroupService.GetReturnTarget(teamEntity);
        }

        /// <summary>Checks if a team is ready to attack.</summary>
        /// <param name="team">The team.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsTeamAttackReady(Team<Sim> team)
        {
            var aiTacticalComponent = team.TacticalComponent;
            var attackingRule = aiTacticalComponent.AttackRule;

            var isTeamAttackReady = false;

            // A team at the wave cap is never ready, whatever its state.
            var hasMaximumAttackWaves =
                aiTacticalComponent.LaunchedWaveCount >= aiTacticalComponent.MaxAttackWaves;
            if (!hasMaximumAttackWaves)
            {
                switch (aiTacticalComponent.State)
                {
                    // Idle always reports ready. When PreparingCondition is set, it also moves the
                    // team into Preparing. States other than Idle and Preparing report not ready.
                    case AITacticalComponent.TacticalState.Idle:
                        if (attackingRule.HasFlag(AITacticalComponent.AttackingRules.PreparingCondition))
                        {
                            aiTacticalComponent.ChangeState(AITacticalComponent.TacticalState.Preparing);
                            isTeamAttackReady = true;
                        }
                        else
                        {
                            isTeamAttackReady = true;
                        }
                        break;
                    case AITacticalComponent.TacticalState.Preparing:
                        isTeamAttackReady = true;
                        break;
                }
            }

            return isTeamAttackReady;
        }

        /// <summary>Checks if a group is ready to begin being monitored for Defensive status.</summary>
        /// <param name="entity">The group entity.</param>
        /// <returns>True if the group is ready to be monitored.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool ShouldWaveBegin(Entity<Sim> entity)
        {
            var gameTime = entity.Game.GetPrimaryComponent<GameTimeComponent>().Time;
            var numAttackers = entity.GetComponent<AITacticalComponent>().AssignedCommanders.Count;

			// Game time is compared against 1.5 in the simulation's own time units.
			return (numAttackers > 0) && (gameTime >= Real64.OnePointFive);
        }

        /// <summary>Checks if a team has defenders.</summary>
        /// <param name="entity">The team entity.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool HasDefenders(Entity<Sim> entity)
        {
            var defenseCommanders = entity.GetComponent<AITacticalComponent>().DefenseCommanders;

            return defenseCommanders.Count > 0;
        }

        /// <summary>Clears the attack manager for the next wave.</summary>
        /// <param name="entity">The team entity.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ClearAttackWave(Entity<Sim> entity)
        {
            var aiTacticalComponent = entity.GetComponent<AITacticalComponent>();

            aiTacticalComponent.AssignedEntities.Clear();
            aiTacticalComponent.AssignedCommanders.Clear();
        }

        /// <summary>A helper method to determine an attack target for an attack wave.</summary>
        /// <param name="teamEntity">The AI team in question.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Target<Sim> DetermineAttackTarget(Entity<Sim> teamEntity)
        {
            // The target is chosen for the current wave index only.
            return mAIGroupService.GetTargetForAttackWave(teamEntity, teamEntity.GetComponent<AITacticalComponent>().CurrentAttackWaveIndex);
        }

        /// <summary>
        /// Determines the target priorities for each attack wave based on the current
        /// division of resources between targets. Sets the scratchpad based on the order.
        /// </summary>
        /// <param name="teamEntity">The team to determine priorities for.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DetermineTeamTargetPriorities(Entity<Sim> teamEntity)
        {
            var targetComponent = teamEntity.GetComponent<AITeamTargetsComponent>();
            var tacticalComponent = teamEntity.GetComponent<AITacticalComponent>();
            var team = teamEntity.GetComponent<Team<Sim>>();

            // The list is created on demand, keyed by the team itself.
            if (!targetComponent.TargetPriorityOrder.ContainsKey(teamEntity))
            {
                targetComponent.TargetPriorityOrder[teamEntity] = new Collection<Entity<Sim>>();
            }

            var playerTeams = targetComponent.TargetPriorityOrder[teamEntity];
            // newOrder is borrowed from the pool and goes back on the method's single exit at the
            // end.
            mEntityCollectionPool.Reserve(out var newOrder);

            // An empty list is seeded from the starting priority. The default case leaves it
            // empty, so seeding is tried again on the next call.
            if (playerTeams.Count == 0)
            {
                //Determine Starting Priorities
                switch (tacticalComponent.StartingPriorityOrder)
                {
                    case AITacticalComponent.EnemyPriorityOrder.First:
                        var first = mTeamMap.FirstPlaceTeams[teamEntity];
                        for (int i = 0; i < first.Count; i++)
                        {
                            playerTeams.Add(first[i]);
                        }
                        break;
                    case AITacticalComponent.EnemyPriorityOrder.Second:
                        var second = mTeamMap.SecondPlaceTeams[teamEntity];
                        for (int i = 0; i < second.Count; i++)
                        {
                            playerTeams.Add(second[i]);
                        }
                        break;
                    case AITacticalComponent.EnemyPriorityOrder.Third:
                        var third = mTeamMap.ThirdPlaceTeams[teamEntity];
                        for (int i = 0; i < third.Count; i++)
                        {
                            playerTeams.Add(third[i]);
                        }
                        break;
                    case AITacticalComponent.EnemyPriorityOrder.Random:
                        playerTeams.AddRange(mTeamMap.AITeamRandomPlaceOrder[teamEntity]);
                        break;
                    default:
                        break;
                }

                // After seeding, newOrder matches playerTeams, so the comparison below finds no
                // change on this call.
                newOrder.AddRange(playerTeams);
            }
            else
            {
                // Otherwise, the team's place order against its enemies decides.
                var scores = mTeamMap.AITeamPlaceOrder[teamEntity];
                for (int i = 0; i < scores.Count; i++)
                {
                    newOrder.Add(scores[i].Team);
                }
            }

            // The list is rebuilt and logged only when the order changes. Three teams with keys 2,
            // 5 and 7 log as "Player 2 -> Player 5 -> Player 7".
            if (!targetComponent.TargetPriorityOrder[teamEntity].SequenceEqual(newOrder))
            {
                var newOrderString = "";
                for (int i = 0; i < newOrder.Count; ++i)
                {
                    if (i == 0)
                    {
                        newOrderString = $"Player {newOrder[i].Key}";
                    }
                    else
                    {
                        newOrderString = $"{newOrderString} -> Player {newOrder[i].Key}";
                    }
                }
                TacticalManagementDiagnosticsUtility.LogTargetPriorityChange(mReporterService?.Reporter, team, newOrderString);

                targetComponent.TargetPriorityOrder[teamEntity].Clear();
                targetComponent.TargetPriorityOrder[teamEntity].AddRange(newOrder);
            }

            mEntityCollectionPool.Release(newOrder);
        }

        /// <summary>Gathers all tactical components in the simulation and reverts them to
        /// their initial state.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CleanUpTacticalComponents()
        {
            // A fresh collection is allocated on every call. This runs only on shutdown and game
            // over.
            var teamEntities = new Collection<Entity<Sim>>();
            mEntityProcess.Game.GetEntities(teamEntities);
            for (var i = 0; i < teamEntities.Count; ++i)
            {
                var teamEntity = teamEntities[i];
                var tacticalComponents = teamEntity.GetComponents<AITacticalComponent>();
                for (var j = 0; j < tacticalComponents.Count; ++j)
                {
                    tacticalComponents[j].ResetToDefaultState();
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CleanUpAITeamTargetPriorities()
        {
            var entities = new Collection<Entity<Sim>>();
            mEntityProcess.Game.GetEntities(entities);
            for (var i = 0; i < entities.Count; ++i)
            {
                var entity = entities[i];
                var aiTeamTargetsComponent = entity.GetComponent<AITeamTargetsComponent>();
                aiTeamTargetsComponent.TargetPriorityOrder.Clear();
            }
        }

        /// <summary>Setup an individual tactical manager based on its initial properties.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetupAITacticalComponent(Entity<Sim> teamEntity)
        {
            var aiTacticalComponent = teamEntity.GetComponent<AITacticalComponent>();
            var rule = aiTacticalComponent.AttackingRuleSet;
            switch (rule)
            {
                case AITacticalComponent.AttackingRuleSets.NoPreparation:
                    aiTacticalComponent.AttackRule = AITacticalComponent.AttackingRules.NoCondition;
                    // NoPreparation starts in Preparing, so the team is ready without passing
                    // through Idle.
                    aiTacticalComponent.ChangeState(AITacticalComponent.TacticalState.Preparing);
                    break;
                case AITacticalComponent.AttackingRuleSets.HaveSpareResources:
                    aiTacticalComponent.AttackRule = AITacticalComponent.AttackingRules.SpareResourcesCondition;
                    break;
            }
        }

        /// <summary>Sets up an attack/defend target component.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetupAITeamTargetsComponent(Entity<Sim> teamEntity)
        {
            var aiTeamTargetsComponent = teamEntity.GetComponent<AITeamTargetsComponent>();

            var teams = new Collection<Entity<Sim>>();
            mEntityProcess.Game.GetEntities(teams);

            // Dictionary.Add throws if the key already exists.
            // TeamInitializationCompleteEventHandler adds the same key.
            aiTeamTargetsComponent.TargetPriorityOrder.Add(teamEntity, new Collection<Entity<Sim>>(teams.Count));
            aiTeamTargetsComponent.TargetPriorityOrder[teamEntity].AddRange(teams);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddToCurrentWave(Entity<Sim> entity)
        {
            // The group is looked up by the process owner, not by a team passed in.
            mTeamMap.AIGroups[this.mEntityProcess.Owner].GetComponent<AIGroupComponent>().AddEntity(entity);
        }

        /// <summary>Handles the event for when a team has finished initializing.</summary>
        /// <param name="ev">Event data</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TeamInitializationCompleteEventHandler(TeamInitializationCompleteEvent ev)
        {
            var team = ev.Entity;
            var teamTargetsComponent = team.GetComponent<AITeamTargetsComponent>();
            // A team the AI does not play has no targets to order.
            if (teamTargetsComponent?.TargetPriorityOrder == null || teamTargetsComponent.TargetPriorityOrder.ContainsKey(team))
            {
                return;
            }
            var teams = new Collection<Entity<Sim>>(8);
            // Initialize collection of enemies to the total number of teams.
            mEntityProcess.Game.GetEntities(teams);
            // Add throws on a duplicate key, so this must run once per team. The list is created
            // empty with capacity for every team, and DetermineTeamTargetPriorities then seeds it.
            teamTargetsComponent.TargetPriorityOrder.Add(team, new Collection<Entity<Sim>>(teams.Count));
        }

        /// <summary>Handles the event for when an entity has created.</summary>
        /// <param name="ev">Event data</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void EntityLifetimeStageEventHandler(EntityLifetimeStageEvent<Sim> ev)
        {
            // Cleared on creation so a reused pooled component does not carry waves from an
            // earlier use.
            if (ev.Stage == LifetimeStage.Created && ev.Entity.HasComponent<AIGroupComponent>())
            {
                ev.Entity.GetComponent<AIGroupComponent>().AttackWaves.Clear();
            }
        }

        /// <summary>Handles initializing new AI groups, if necessary.</summary>
        /// <param name="ev">Event parameters</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AIGroupCreatedEventHandler(AIGroupCreatedEvent ev)
        {
            // Set up any initial settings for the commanders.
            var newCommander = ev.CommanderEntity;
            if (newCommander.HasComponent<Commander>())
            {
                var teamEntity = mTeamMap[newCommander.GetComponent<Commander>().Team];
                var attackWaveGroup = ev.GroupComponent;
                var type = attackWaveGroup.SpawnType;

                // Army and worker groups are skipped here. Only other group types register with a
                // wave.
                var taskGroupIgnore =
                        type == AICommanderAttributes.AIGroupType.ArmyGroup ||
                        type == AICommanderAttributes.AIGroupType.WorkerGroup;
                // Task groups are initialized outside of this method.
                if (!taskGroupIgnore)
                {
                    AIGroupComponent aiGroups = teamEntity.GetComponent<AIGroupComponent>();
                    // Initialize a combat group.
                    aiGroups.RegisterEntity(
                        commanderEntity: ev.CommanderEntity,
                        attackWaveIndex: ev.AttackWaveIndex);
                }
            }
        }

        /// <summary>Handles updating group member status.</summary>
        /// <param name="ev">Event parameters.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AIModifyGroupMemberEventHandler(AIModifyGroupMemberEvent<Sim> ev)
        {
            var commander = ev.Tag;
            if (commander.HasComponent<Commander>())
            {
                var teamEntity = mTeamMap[commander.GetComponent<Commander>().Team];
                var attackWaveGroup = teamEntity.GetComponent<AIGroupComponent>();

                // The event does not name a wave, so every wave of the team is updated.
                for (int i = 0; i < attackWaveGroup.AttackWaves.Count; i++)
                {
                    attackWaveGroup.UpdateGroup(
                        entity: teamEntity,
                        attackWaveIndex: i);
                }
            }
        }

        /// <summary>Called when the game is over.</summary>
        /// <param name="ev">Event data.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GameOverEventHandler(GameOverEvent ev)
        {
            // The same cleanup runs on shutdown.
            CleanUpTacticalComponents();
            CleanUpAITeamTargetPriorities();
        }
    }
}
