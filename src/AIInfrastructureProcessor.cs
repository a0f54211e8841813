/*
 * Runs the AI infrastructure of the commanders in three passes per simulation step, through
 * RunProcess over AIInfrastructureComponent holders. The first pass hands pending production and
 * construction tasks on each task board to an entity of the commander that can cast their ability.
 * The second turns the build order's rules into new board tasks. The third scores the produceable
 * unit and building types of the current army tier and queues the best affordable one as a
 * production task. Event handlers equip a newly created AI commander, hand it its constructed
 * buildings, place anchors at game start and share tech types on tier upgrades. Instance
 * scratchpads are cleared and refilled by each use, and the static task pools are
 * reference-counted across processors.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Log;
using Carbon.Core.Map;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pathing.Flow;
using Carbon.Core.Pooling;
using Carbon.Core.Services;
using Carbon.Core.Storage;
using Carbon.Simulation.Data;
using Carbon.Simulation.Map;
using Carbon.Simulation.Systems.Maps;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// Sim processor for AI infrastructure building and production logic.
    /// </summary>
    public sealed partial class AIInfrastructureProcessor : SimProcessorBase, IUse<RTSGameMap>, IUse<GameAttributes>, IUse<ReporterService>
    {
        #region Constants

        /// <summary>
        /// Label of the profiling zone opened around each DoProcess call.
        /// </summary>
        private static readonly Name sAIInfrastructureLabel = Name.Create("AIInfrastructureProcessor");

        /// <summary>
        /// Compared in OnInitialize against AIBuildRule.kSize; a mismatch fails the validator's
        /// Assert.
        /// </summary>
        private const int kExpectedAIBuildOrderAttributesSize = 8;

        /// <summary>
        /// Compared in OnInitialize against RosterItemAttributes.kSize.
        /// </summary>
        private const int kExpectedRosterItemAttributesSize = 8;

        /// <summary>
        /// Initial capacity of the build action scratchpad, which OnInitialize checks again against
        /// this value.
        /// </summary>
        private const int kExpectedBuildRuleScratchpadSize = 16;

        /// <summary>
        /// Capacity of the produceable tag scratchpad, checked in OnInitialize.
        /// </summary>
        private const int kExpectedProduceableEntriesScratpadSize = 8;

        /// <summary>
        /// Capacity of the produceable scratchpad and of its pool.
        /// </summary>
        private const int kExpectedProduceableScratchpadSize = 8;

        /// <summary>
        /// Used for two scratchpads: the production slots and the produceable scores. OnInitialize
        /// checks both against it.
        /// </summary>
        private const int kExpectedProductionSlotScratchpadSize = 8;

        private const int kExpectedProduceableTagScratchpadSize = 8;

        /// <summary>
        /// Capacity of the scratchpad that holds one commander's production entities during the
        /// build order pass.
        /// </summary>
        private const int kExpectedEntityScratchpadSize = 32;

        #endregion

        #region Fields

        private readonly SimRequirementValidator mValidator;

        private readonly Random mRandom;

        /// <summary>
        /// Set in OnInitialize and cleared in OnShutdown. The handlers and passes post events and
        /// query entities through it, so they depend on running between those calls.
        /// </summary>
        private EntityProcess<Sim, SimCreationPayload> mEntityProcess;

        /// <summary>
        /// Bound through IUse. Its bounding box becomes each infrastructure commander's query
        /// bounds, and anchor placement at game start reads it.
        /// </summary>
        private RTSGameMap mRTSGameMap;

        /// <summary>
        /// Bound through IUse and reset to default on unbind. Supplies the sim time stamp for
        /// priority times, the tier count for the world state and the AI data a new commander's
        /// build order comes from.
        /// </summary>
        private GameAttributes mGameAttributes;

        private ReporterService mReporterService;

        // Not available to non-diagnostics builds at this time so nulls will happen and we need to check
        // for that when we use this member.
        private EntityTrackerReporter mEntityTrackerReporter;

        private readonly Collection<AIBuildOrderAttributes> mAIBuildOrderAttributesScratchpad;

        private readonly Collection<RosterItemAttributes> mRosterItemAttributesScratchpad;

        /// <summary>
        /// Build actions chosen for one commander. Cleared before each rule evaluation, then sorted
        /// and tried by ExecuteBestBuildActions.
        /// </summary>
        private readonly Collection<BuildAction> mBuilActionsScratchpad;

        private readonly Collection<Tag> mProduceableTagsScratchpad;

        /// <summary>
        /// One commander's constructed buildings and operable builders, rebuilt from empty for each
        /// build order callback.
        /// </summary>
        private readonly Collection<Entity<Sim>> mEntityScratchpad;

        /// <summary>
        /// Produceable types of the current tier for one commander. Elements are reserved from, and
        /// given back to, the scratchpad's own pool.
        /// </summary>
        private readonly PooledCollectionScratchpad<Produceable> mProduceablesScratchpad;

        /// <summary>
        /// One slot per production slot of each accepted building type. Each slot points back at
        /// its produceable.
        /// </summary>
        private readonly PooledCollectionScratchpad<ProductionSlot> mProductionSlotsScratchpad;

        /// <summary>
        /// Shared state that each SelectBestProduceable call resets and refills before scoring:
        /// resources, population, cap and tiers.
        /// </summary>
        private readonly ProductionWorldState mProductionWorldState;

        /// <summary>
        /// Scores of one selection, each indexing into the produceable scratchpad. Scoring
        /// validates that it starts empty, and it is cleared once a winner is picked.
        /// </summary>
        private readonly Collection<ProduceableScore> mProduceableScoreScratchpad;

        // The units of each entry of the army specification tier, by entry.
        private readonly Collection<Collection<Entity<Sim>>> mProducableTypes;

        /// <summary>
        /// Created once in the constructor, so DoProcess passes the same delegate instance every
        /// step rather than converting the method group again.
        /// </summary>
        private readonly System.Action<Entity<Sim>, IConsistencyRecord> mProcessInfrastructureDelegate;

        // The length of a frame, by which the build rules' timers run down.
        private Real mTickLength;

        // The processors of the process's simulations that made the infrastructure tasks' pools.
        private static int sTaskPoolUsers;

        private readonly System.Action<Entity<Sim>, Collection<Entity<Sim>>> mCollectAnchorEntityListDelegate;

        private readonly System.Action<Entity<Sim>, Collection<Entity<Sim>>> mUpdateHQAnchorEntityDelegate;

        #endregion

        #region Construction

        /// <summary>
        /// The scratchpads at the sizes <see cref="OnInitialize"/> checks, and the passes the
        /// processor runs over the AI commanders with an infrastructure.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public AIInfrastructureProcessor()
            : base(SimProfilerCategory.AI, nameof(AIInfrastructureProcessor))
        {
            // Scratchpads get their expected capacities here, and OnInitialize asserts those
            // capacities.
            mRandom = new Random();
            mAIBuildOrderAttributesScratchpad = new Collection<AIBuildOrderAttributes>(kExpectedAIBuildOrderAttributesSize);
            mRosterItemAttributesScratchpad = new Collection<RosterItemAttributes>(kExpectedRosterItemAttributesSize);
            mBuilActionsScratchpad = new Collection<BuildAction>(kExpectedBuildRuleScratchpadSize);
            mProduceableTagsScratchpad = new Collection<Tag>(kExpectedProduceableEntriesScratpadSize);
            mEntityScratchpad = new Collection<Entity<Sim>>(kExpectedEntityScratchpadSize);
            mProduceablesScratchpad = new PooledCollectionScratchpad<Produceable>(kExpectedProduceableScratchpadSize);
            mProductionSlotsScratchpad = new PooledCollectionScratchpad<ProductionSlot>(kExpectedProductionSlotScratchpadSize);
            mProductionWorldState = new ProductionWorldState();
            // The score scratchpad takes the production slot size, and OnInitialize compares it to
            // that same constant.
            mProduceableScoreScratchpad = new Collection<ProduceableScore>(kExpectedProductionSlotScratchpadSize);
            // Starts empty. SelectBestProduceable stops before pruning and scoring while this
            // holds no lists.
            mProducableTypes = new Collection<Collection<Entity<Sim>>>();
            // The delegates are bound once here, for reuse on every call.
            mProcessInfrastructureDelegate = ProcessInfrastructure;
            mCollectAnchorEntityListDelegate = CollectAnchorEntityList;
            mUpdateHQAnchorEntityDelegate = UpdateHQAnchorEntity;
        }

        #endregion

        #region SimProcessorBase Implementation

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // Every size pair is compared and the single Assert at the end fails if any pair
            // differs. This happens before the entity process is stored, the pools are created or
            // handlers are added.
            mValidator
                .ValidateEqual(kExpectedAIBuildOrderAttributesSize, AIBuildRule.kSize)
                .ValidateEqual(kExpectedRosterItemAttributesSize, RosterItemAttributes.kSize)
                .ValidateEqual(kExpectedBuildRuleScratchpadSize, mBuilActionsScratchpad.Capacity)
                .ValidateEqual(kExpectedProduceableEntriesScratpadSize, mProduceableTagsScratchpad.Capacity)
                .ValidateEqual(kExpectedProductionSlotScratchpadSize, mProduceableScoreScratchpad.Capacity)
                .ValidateEqual(kExpectedProduceableScratchpadSize, mProduceablesScratchpad.Capacity)
                .ValidateEqual(kExpectedProductionSlotScratchpadSize, mProductionSlotsScratchpad.Capacity)
                .ValidateEqual(kExpectedEntityScratchpadSize, mEntityScratchpad.Capacity)
                .Assert();

            // Stored first, because the handlers added below post events and query entities
            // through it.
            mEntityProcess = entityProcess;
            // The frame length is read once and is fixed for the processor's lifetime. An entity
            // process that is not a SimulationBase makes the cast throw.
            mTickLength = ((SimulationBase)entityProcess).Settings.DeltaTime;
            // Reference-counted, so only the first processor to initialize creates the pools.
            InitializeTaskPools();

            // Events.
            mEntityProcess.AddHandler<AICommanderCreatedEvent>(AICommanderCreatedEventHandler);
            // Handlers are added in this order, and OnShutdown removes them in reverse.
            mEntityProcess.AddHandler<EntityLifetimeStageEvent<Sim>>(EntityLifetimeStageEventHandler);
            mEntityProcess.AddHandler<GameStartEvent>(GameStartEventHanlder);
            mEntityProcess.AddHandler<TierTechUpdatedEvent>(TierTechUpdatedEventHandler);

            // Services are bound by the simulation's context (IUse).
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // Services are unbound by the simulation's context (IUse).
            ShutdownTaskPools();

            // Events.
            mEntityProcess.RemoveHandler<TierTechUpdatedEvent>(TierTechUpdatedEventHandler);
            // Pools are shut down before the handlers are removed. Removal reads mEntityProcess,
            // so the field is still set here.
            mEntityProcess.RemoveHandler<GameStartEvent>(GameStartEventHanlder);
            mEntityProcess.RemoveHandler<EntityLifetimeStageEvent<Sim>>(EntityLifetimeStageEventHandler);
            mEntityProcess.RemoveHandler<AICommanderCreatedEvent>(AICommanderCreatedEventHandler);

            // Cleared last, after every removal that needed it.
            mEntityProcess = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(
            EntityProcess<Sim, SimCreationPayload> entityProcess, 
            IConsistencyRecord consistencyRecord)
        {
            // The using declaration closes the profiling zone when DoProcess returns. The three
            // passes below run in a fixed order: task hand-off, build order, army production.
            // Tasks added by the two later passes are therefore handed out no earlier than the
            // next step.
            using var calculator = ZoneScopePool.Get(sAIInfrastructureLabel);

            // Process layers.
            RunProcess<AIInfrastructureComponent>(mProcessInfrastructureDelegate, consistencyRecord);

            // Execute build order.
            RunProcess<AIInfrastructureComponent>(ProcessBuildOrder, consistencyRecord);

            // Execute production.
            RunProcess<AIInfrastructureComponent>(ProcessArmyProduction, consistencyRecord);
        }

        #endregion

        #region Infrastructure Logic

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessInfrastructure(Entity<Sim> entity, IConsistencyRecord consistencyRecord)
        {
            // Components are fetched once per commander per step.
            var infrastructureComponent = entity.GetComponent<AIInfrastructureComponent>();
            var taskBoardComponent = entity.GetComponent<TaskBoardComponent>();
            var buildQueueComponent = entity.GetComponent<BuildQueueComponent>();
            // A commander without a task board or build queue is skipped entirely, including the
            // tick of its build rule timers.
            if (taskBoardComponent == null || buildQueueComponent == null)
            {
                return;
            }

            // The build rules' timers run down by the frame.
            SimBuildOrderHelper.TickBuildRules(infrastructureComponent.Attributes.InfrastructureAI.GlobalAIInfrastructureAttributes.AIBuildRulesList, mTickLength);

            // The board's waiting production and construction tasks go to the commander's entities
            // that can use their ability, each ordered to cast it (a construction at the task's
            // target); a task no entity can take waits in the build queue.
            for (var q = 0; q < taskBoardComponent.Queues.Count; ++q)
            {
                // Indexed loop, because handed-out tasks are removed from this list during
                // iteration.
                var tasks = taskBoardComponent.Queues[q].Tasks;
                for (var t = 0; t < tasks.Count; ++t)
                {
                    var task = tasks[t];
                    // Only pending production or construction tasks that name an ability are
                    // handed out. Any other task stays on the board untouched.
                    if (!(task is ArmyProductionTask || task is ConstructionTask) || !task.Pending || task.Ability == null)
                    {
                        continue;
                    }
                    // A construction task needs a valid target to be placed at; a production task
                    // may have none.
                    if (task is ConstructionTask && !task.Target.TargetIsValid)
                    {
                        continue;
                    }

                    // The first entity found that can cast and belongs to this commander takes the
                    // task, so the choice follows the entity query's order.
                    var caster = FindInfrastructureCaster(entity, task.Ability);
                    if (!caster.IsValid)
                    {
                        // With no caster this step, the task stays pending on the board and is
                        // tried again next step.
                        continue;
                    }

                    // A fresh target list for each order. It holds the task's target when that
                    // target is valid and is empty otherwise.
                    var targets = new Collection<Target<Sim>>();
                    if (task.Target.TargetIsValid)
                    {
                        targets.Add(task.Target);
                    }
                    // The order is posted for later processing, not run here. The commander is the
                    // issuer and the caster is the entity that casts.
                    mEntityProcess.Post(EnqueueAbilityOrderEvent.GetEvent(entity, task.Ability, caster, targets, OrderQueueOption.Enqueue));
                    // The task records its caster and commander before it leaves the board and is
                    // released.
                    task.Assign(caster, entity);
                    // Decrementing t after the removal makes the next iteration read the task that
                    // moved into this index.
                    tasks.RemoveAt(t--);
                    task.Release();
                }
            }

            // Refreshed after the hand-off, so the build queue is rebuilt from the tasks still on
            // the board.
            buildQueueComponent.Refresh(taskBoardComponent);
        }

        /// <summary>
        /// The first entity of the commander that can use the ability (none: the empty handle).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Entity<Sim> FindInfrastructureCaster(Entity<Sim> commander, AbilityAttributes ability)
        {
            // Without a bound entity process or entity system there is nothing to search, and the
            // empty handle is returned.
            if (mEntityProcess?.EntitySystem == null)
            {
                return Entity<Sim>.None;
            }
            foreach (Entity<Sim> candidate in mEntityProcess.EntitySystem.Query().HasAll<AbilityCollectionComponent>())
            {
                // CanInvoke is checked first, so the ownership lookup runs only for candidates
                // that can cast.
                if (ability.CanInvoke(candidate) && CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(candidate) == commander)
                {
                    return candidate;
                }
            }
            return Entity<Sim>.None;
        }

        /// <summary>
        /// The pools of the infrastructure tasks: made by the first simulation of the process,
        /// ended by the last.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void InitializeTaskPools()
        {
            // Interlocked keeps the count correct when simulations initialize on different
            // threads. Only the step from 0 to 1 creates the pools; for example, the second
            // processor sees 2 and creates nothing.
            if (System.Threading.Interlocked.Increment(ref sTaskPoolUsers) == 1)
            {
                ArmyProductionTask.InitializePool();
                ConstructionTask.InitializePool();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ShutdownTaskPools()
        {
            // Must pair with InitializeTaskPools. With three users, only the third shutdown brings
            // the count to 0 and shuts the pools.
            if (System.Threading.Interlocked.Decrement(ref sTaskPoolUsers) == 0)
            {
                ArmyProductionTask.ShutdownPool();
                ConstructionTask.ShutdownPool();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessBuildOrder(Entity<Sim> entity, IConsistencyRecord consistencyRecord)
        {
            var infrastructureComponent = entity.GetComponent<AIInfrastructureComponent>();

            // Commander infrastructure state.
            ref var globalBuildAttributes = ref infrastructureComponent.Attributes.InfrastructureAI.GlobalAIInfrastructureAttributes;

            // Ignore if there are no global build rules (no js or lua file). The system is bypassed.
            if (globalBuildAttributes.AIBuildRulesList.Count == 0)
            {
                return;
            }

            // Check build queue. There can be multiple but we should only consider new ones every so often.
            var buildQueueComponent = entity.GetComponent<BuildQueueComponent>();

            // Produceables yields the build queue of every infrastructure commander. This callback
            // therefore runs once per such queue: each run checks this commander's queue against
            // the iterated queue's capacity, then evaluates this commander's rules.
            Produceables.ForEach(produceablesComponent =>
            {
                // Ensure the build queue has some capacity to fill before the build order is processed.
                if (!buildQueueComponent.AllBuildQueueItemsAddedThisOngoingFrame() ||
                    !buildQueueComponent.BuildQueueHasSpace(produceablesComponent.BuildQueueCapacity) ||
                    !buildQueueComponent.BuildQueue.IsEmpty)
                {
                    return;
                }

                // Find all production entity's that are owned by the commander so we can use that list to
                // evaluate build rules.
                var productionEntities = mEntityScratchpad;
                // The shared scratchpad is cleared first, because it still holds entities from the
                // previous callback.
                productionEntities.Clear();
                // If the commander has no constructed building and no operable builder, this
                // callback ends.
                if (!CollectProductionEntities(entity, productionEntities))
                {
                    return;
                }

                // Do the rules need execution.
                var buildActions = mBuilActionsScratchpad;
                // Cleared for the same reason: actions from an earlier callback would otherwise be
                // tried again.
                buildActions.Clear();
                // False means a chosen overflow rule is blocked while over the unit cap, so
                // nothing is executed this time.
                if (!EvaluateBuildRules(entity, productionEntities, buildActions))
                {
                    return;
                }

                // Execute the best build action.
                ExecuteBestBuildActions(entity, buildActions);
            });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool CollectProductionEntities(Entity<Sim> entity, Collection<Entity<Sim>> productionEntities)
        {
            // Ownership of each building and unit is tested through this component's player index
            // check.
            var commanderComponent = entity.GetComponent<PlayerCommanderComponent>();

            // Entities.Building iterates entities with a production component. A producer without
            // a BuildingComponent gets one built for the pass.
            Entities.Building.ForEach(buildingComponent =>
            {
                // A building is accepted only when it is constructed, is not a ghost, and it
                // belongs to this commander.
                if (!buildingComponent.IsConstructed || buildingComponent.IsGhost || !commanderComponent.IsCommanders(buildingComponent.PlayerIndex))
                {
                    return;
                }

                productionEntities.Add(buildingComponent.This);
            });

            // A unit counts only when its attributes allow building and mark it as an operable
            // builder.
            Entities.Unit.ForEach(unitComponent =>
            {
                if (!unitComponent.Attributes.CanBuild || !unitComponent.Attributes.IsOperableBuilder || !commanderComponent.IsCommanders(unitComponent.PlayerIndex))
                {
                    return;
                }

                productionEntities.Add(unitComponent.This);
            });
            
            // System is bypassed if there are no entities to process the build order.
            return productionEntities.Count != 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool EvaluateBuildRules(
            Entity<Sim> entity,
            Collection<Entity<Sim>> productionEntities,
            Collection<BuildAction> buildActions)
        {
            // Evaluate production buildings.
            var infrastructureComponent = entity.GetComponent<AIInfrastructureComponent>();

            // Commander infrastructure state.
            ref var commanderBuildAttributes = ref infrastructureComponent.Attributes;
            // Both refs reach into the component, so the overflow flags set below persist on it.
            ref var globalBuildAttributes = ref commanderBuildAttributes.InfrastructureAI.GlobalAIInfrastructureAttributes;
            ref var aiBuildRulesList = ref globalBuildAttributes.AIBuildRulesList;

            // Task board.
            var taskBoardComponent = entity.GetComponent<TaskBoardComponent>();

            // Counting info for commander's entities.
            ref var commanderAttributes = ref entity.GetComponent<PlayerCommanderComponent>().Info.Attributes;

            // The helper reports each chosen rule with its index through the callback, which
            // appends the rule to the shared scratchpad. The count of owned types serves as the
            // current unit count.
            SimBuildOrderHelper.CalculateBuildActions(
                productionEntities,
                aiBuildRulesList,
                globalBuildAttributes.IntervalBetweenBuildRules,
                globalBuildAttributes.MaxMiningTier,
                globalBuildAttributes.MaxArmySize,
                commanderAttributes.OwnedTypes.Count,
                new BuildOrderContext(new Collection<int>(commanderBuildAttributes.Resources), taskBoardComponent, commanderAttributes),
                (buildRule, index) =>
                {
                    buildActions.Add(new BuildAction() { BuildRule = buildRule, Index = index });
                });

            // Fetched before the try, so the finally releases it on every exit.
            var playerEntity = SimUtils.GetPlayerEntityEntity(entity, mEntityProcess);

            try
            {
                // Check to see if the task scheduler can handle 'interval' abilities AND some of the buildings have hit the
                // unit cap.  If so then can we find a better replacement to execute the interval building rule until the
                // unit cap is free again?
                if (GlobalConstants.kPrimaryUnitCap > 0 && buildActions.Count > 1)
                {
                    int currentUnitCount = commanderAttributes.OwnedTypes.Count;

                    // Overflow flags are searched once per commander. The flag is set before the
                    // search, so the search is not repeated even when it finds no overflow rule.
                    if (!globalBuildAttributes.HasCheckedOverflowBuildRules)
                    {
                        globalBuildAttributes.HasCheckedOverflowBuildRules = true;
                        SimBuildOrderHelper.FindOverflowBuildingFlags(playerEntity, taskBoardComponent, aiBuildRulesList);
                    }

                    if (globalBuildAttributes.NumberOfOverflowBuildRules > 0)
                    {
                        // Check to see if any of chosen production buildings specified it's an overflow producer (front of file
                        // to back of file like research buildings).  So if any of the building rules are an overflow building
                        // and we're currently over the unit cap then look for options.
                        bool isOverUnitCap = currentUnitCount > GlobalConstants.kPrimaryUnitCap;
                        bool bIsFirstBuild = false;

                        // Check to see if we are choosing more than one build option and if any of them are experimental (and thus hitting the unit cap).
                        int nbIntervalOverFlowBuildRule = 0;
                        int intervalOverFlowBuildRuleIndex = -1;

                        // Counts the chosen overflow rules and records one whose scheduler timer
                        // exactly equals the interval. With several such rules, the last one in
                        // the list is recorded.
                        for (int i = 0; i < buildActions.Count; ++i)
                        {
                            ref var build = ref buildActions[i].BuildRule;

                            if (!build.bIsOverflowBuildRule)
                            {
                                continue;
                            }

                            nbIntervalOverFlowBuildRule++;

                            if (build.RecalockSchedularTimer == globalBuildAttributes.IntervalBetweenBuildRules)
                            {
                                intervalOverFlowBuildRuleIndex = i;
                                bIsFirstBuild = true;
                            }
                        }

                        // Under the cap, or with no overflow rule chosen, every action stands.
                        if (isOverUnitCap && nbIntervalOverFlowBuildRule > 0)
                        {
                            // Not enough room in building to for the new build so wait until there is or try another building.
                            if (bIsFirstBuild && intervalOverFlowBuildRuleIndex >= 0)
                            {
                                ref var buildRule = ref buildActions[intervalOverFlowBuildRuleIndex];
                                // A single overflow rule counts as already settled, so the loop is
                                // skipped and the rule stays.
                                bool bFoundReplacement = nbIntervalOverFlowBuildRule == 1;

                                // TryToFindReplacementBuildingTarget returns true on both of its
                                // paths, so this loop runs its body at most once.
                                while (!bFoundReplacement)
                                {
                                    // Not enough room for production of new artefact then don't build a new one.
                                    if (!globalBuildAttributes.PrecheckBuildSchedulerSucceeded)
                                    {
                                        if (!SimBuildOrderHelper.CheckForBuildSchedulerAvailableSpaceForBuildRule(playerEntity, buildRule.Index, aiBuildRulesList))
                                        {
                                            return false;
                                        }
                                    }

                                    // Find a replacement building for this target.
                                    bFoundReplacement = TryToFindReplacementBuildingTarget(ref buildActions,
                                        playerEntity,
                                        nbIntervalOverFlowBuildRule,
                                        intervalOverFlowBuildRuleIndex,
                                        globalBuildAttributes.MaxMiningTier,
                                        globalBuildAttributes.HasCheckedTaskCompleteType,
                                        globalBuildAttributes.ExperimentalCheckTaskTarget,
                                        taskBoardComponent,
                                        GlobalConstants.kPrimaryUnitCap - currentUnitCount,
                                        aiBuildRulesList,
                                        commanderAttributes.OwnedTypes);
                                }
                            }
                            else
                            {
                                // We skip this build rule all together as they are experimental buildings and over the unit cap (no room
                                // to build this frame).
                                return false;
                            }
                        }
                    }
                }
            }
            finally
            {
                // Runs on every exit, including the early false returns in the overflow branch.
                ReleasePlayerEntity(playerEntity);
            }

            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ExecuteBestBuildActions(Entity<Sim> entity, Collection<BuildAction> buildActions)
        {
            // Infrastructure layers.
            var infrastructureComponent = entity.GetComponent<AIInfrastructureComponent>();

            // Commander infrastructure state.
            ref var commanderBuildAttributes = ref infrastructureComponent.Attributes;
            ref var globalBuildAttributes = ref commanderBuildAttributes.InfrastructureAI.GlobalAIInfrastructureAttributes;

            // Task board.
            var taskBoardComponent = entity.GetComponent<TaskBoardComponent>();

            // Sort the build actions based on the priority.
            buildActions.Sort(BuildActionComparer.kDefaultComparer);

            // As the build action priority can be defined in the lua file, find the highest priority build action that
            // succeeds to return. Other build actions (if any) can be attempted next frame.
            for (var i = 0; i < buildActions.Count; ++i)
            {
                // The actions were sorted by descending priority. The first action that adds a
                // task ends the pass, and the rest wait for a later step.
                var action = buildActions[i];

                // Construction rules also need a free build slot; production rules go straight to
                // the board.
                var succeeded = action.BuildRule.IsConstruction ?
                    TryConstructAbility(entity, action.BuildRule.Ability, action.BuildRule.Priority, globalBuildAttributes, infrastructureComponent, taskBoardComponent) :
                    TryProduceAbility(entity, action.BuildRule.Ability, action.BuildRule.Priority, globalBuildAttributes, taskBoardComponent);

                if (succeeded)
                {
                    return;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool TryConstructAbility(
            Entity<Sim> entity,
            AbilityAttributes ability, 
            Real priority, 
            GlobalAIInfrastructureAttributes globalBuildAttributes, 
            AIInfrastructureComponent infrastructureComponent, 
            TaskBoardComponent taskBoardComponent)
        {
            // The search cycle passed is the value before the increment, so each later slot check
            // in this call gets the next value.
            var hasAnySlotAvailable = HasBuildSlotAvailable(entity,
                ability,
                infrastructureComponent.Attributes.InfrastructureAI.BuildSlotRule,
                infrastructureComponent.Attributes.InfrastructureAI.Query,
                infrastructureComponent.TaskBoardTaskCountsLastChecked,
                globalBuildAttributes.BuildingSearchCycle++);

            // A task is added only when a slot is free. Its priority time is the sim time stamp
            // plus the cast time when this action outranks the board, and zero otherwise. For
            // example, stamp 10000 and cast time 500 give 10500.
            bool succeeded = hasAnySlotAvailable && taskBoardComponent.TryAdd(
                ConstructionTask.Attributes with
                {
                    Ability = ability,
                    HighestPriorityTime = EnsureIsHighestPriorityTask<ConstructionTask>(priority, taskBoardComponent) ? mGameAttributes.SimTimeStampMs + ability.CastTime : Real.Zero
                });

            // Dependencies are queued only after the main task was accepted. Each needs its own
            // free slot, gets no priority time, and has its TryAdd result ignored.
            if (succeeded)
            {
                // Attempt to add any dependencies of the building ability.
                IList<AbilityAttributes> abilityDependencies = mEntityProcess.World.Entities
                    .GetSingleton<AttributesManager>()
                    .GetAttributes<AbilityAttributesStore>()
                    .GetCachedDependenciesByPriority(ability);

                abilityDependencies.ForEach(dependencyAbility =>
                {
                    var hasAnyDependencySlotAvailable = HasBuildSlotAvailable(entity,
                        dependencyAbility,
                        infrastructureComponent.Attributes.InfrastructureAI.BuildSlotRule,
                        infrastructureComponent.Attributes.InfrastructureAI.Query,
                        infrastructureComponent.TaskBoardTaskCountsLastChecked,
                        globalBuildAttributes.BuildingSearchCycle++);

                    if (hasAnyDependencySlotAvailable)
                    {
                        _ = taskBoardComponent.TryAdd(
                            ConstructionTask.Attributes with
                            {
                                Ability = dependencyAbility
                            });
                    }
                });
            }

            // Only the main task decides success; a failed dependency addition does not change it.
            return succeeded;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool TryProduceAbility(
            Entity<Sim> entity,
            AbilityAttributes ability,
            Real priority,
            GlobalAIInfrastructureAttributes globalBuildAttributes, 
            TaskBoardComponent taskBoardComponent)
        {
            // Production has no slot check, but it claims a priority time under the same rule as
            // construction.
            bool succeeded = taskBoardComponent.TryAdd(
                ArmyProductionTask.Attributes with 
                {
                    Ability = ability,
                    HighestPriorityTime = EnsureIsHighestPriorityTask<ArmyProductionTask>(priority, taskBoardComponent) ? mGameAttributes.SimTimeStampMs + ability.CastTime : Real.Zero
                });

            // Dependencies are added without slot checks once the main task is accepted, and their
            // failures are ignored.
            if (succeeded)
            {
                // Attempt to add any dependencies of the building ability.
                IList<AbilityAttributes> abilityDependencies = mEntityProcess.World.Entities
                    .GetSingleton<AttributesManager>()
                    .GetAttributes<AbilityAttributesStore>()
                    .GetCachedDependenciesByPriority(ability);

                abilityDependencies.ForEach(dependencyAbility => 
                {
                    _ = taskBoardComponent.TryAdd(
                        ArmyProductionTask.Attributes with 
                        {
                            Ability = dependencyAbility
                        });
                });
            }

            return succeeded;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool EnsureIsHighestPriorityTask<TTask>(Real priority, TaskBoardComponent taskBoardComponent) where TTask : TaskBase
        {
            // Ensure the build priority is the highest one or not?
            if (taskBoardComponent.HasTask<TaskBase>(
                _ => true,
                t => t.HighestPriorityTime != Real.Zero))
            {
                return false;
            }

            // Is the current build action's priority the highhest one?
            return taskBoardComponent.EmptyReadOnlyTaskBoardTasks.EnumerateAll<TTask>().All(
                in priority,
                static (in Real priority, TTask t) => priority != Real.Zero && (t.Pending || t.Started) && t.Priority <= priority);
        }

        #endregion

        #region Army Production

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessArmyProduction(Entity<Sim> entity, IConsistencyRecord consistencyRecord)
        {
            var infrastructureComponent = entity.GetComponent<AIInfrastructureComponent>();

            var currentTierComponent = entity.GetComponent<AICurrentTierComponent>();
            var buildQueueComponent = entity.GetComponent<BuildQueueComponent>();
            var scoutComponent = entity.GetComponent<AIScoutComponent>();

            // Read only for its rule count.
            var globalAIInfrastructureAttributes = infrastructureComponent.Attributes.InfrastructureAI.GlobalAIInfrastructureAttributes;
            var hasEnabledProductionRules = globalAIInfrastructureAttributes.AIBuildRulesList.Count != 0;

            // The scout flag is true exactly when the build order has no rules. It is set before
            // the scripting check, so it updates even when production is off.
            scoutComponent.IsArmyProductionEnabled = !hasEnabledProductionRules;

            var productionEnabledByScriptingAttribute = entity
                .GetComponent<PlayerCommanderComponent>()
                .Info
                .Attributes
                .IsUnitProductionEnabled;

            // Production switched off in the commander's attributes stops the pass here.
            if (!productionEnabledByScriptingAttribute)
            {
                return;
            }

            var currentTier = currentTierComponent.CurrentTier;
            var maximumTier = infrastructureComponent.Attributes.ArmyTiers.Max;

            // The army tiers are indexed directly by the current tier.
            var selection = GetCurrentArmySpecificationTier(entity);

            // Production stops once the commander is at or past the maximum tier and every entry
            // of the tier has a non-empty roster that reaches a minimum count other than 0xFF.
            var allSelected = currentTier >= maximumTier && selection.Entries.TrueForAll(
                entry => entry.Roster.Index.Count != 0 &&
                         entry.Roster.MinCount != 0xFF &&
                         entry.Roster.Index.Count >= entry.Roster.MinCount);

            // Don't do anything if all the production slots are unlocked and the factions satisfy optimal army composition
            if (allSelected)
            {
                return;
            }

            // Trying to saturate the queue here
            if (!buildQueueComponent.AllBuildQueueItemsAddedThisOngoingFrame())
            {
                return;
            }

            var produceables = mProduceablesScratchpad;
            var productionSlots = mProductionSlotsScratchpad;

            // Both scratchpads give their elements back to their pools before being refilled for
            // this commander.
            productionSlots.Clear();
            produceables.Clear();

            // With no produceable type, the queue is left as it is.
            if (!ExtractProduceable(entity, selection, produceables, productionSlots))
            {
                return;
            }

            // Fill up the army queue to the brim.
            var remainingAttempts = buildQueueComponent.BuildQueueCapacity - buildQueueComponent.BuildQueue.Count;
            // Attempts are capped at the free queue space on entry; for example, capacity 5 with 2
            // queued allows at most 3 selections. The loop also ends as soon as the queue is full,
            // and a selection that queues nothing still uses up an attempt.
            while (remainingAttempts-- > 0 && buildQueueComponent.BuildQueue.Count != buildQueueComponent.BuildQueueCapacity)
            {
                SelectBestProduceable(entity, selection, produceables, productionSlots);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private AIArmySpecificationTier GetCurrentArmySpecificationTier(Entity<Sim> entity)
        {
            var currentTier = entity
                .GetComponent<AICurrentTierComponent>()
                .CurrentTier;

            var infrastructureComponent = entity.GetComponent<AIInfrastructureComponent>();

            // The tier list is indexed directly by the current tier.
            return infrastructureComponent.Attributes.ArmyTiers[currentTier];
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ExtractProduceable(
            Entity<Sim> entity,
            AIArmySpecificationTier selection,
            PooledCollectionScratchpad<Produceable> produceables,
            PooledCollectionScratchpad<ProductionSlot> productionSlots)
        {
            var commanderComponent = entity.GetComponent<PlayerCommanderComponent>();

            // Accepted unit types become produceables when they can build, are operable builders
            // and bring a build ability not already present.
            AcceptedTypes.ForEach(commanderComponent, unitAttributes =>
            {
                if (!unitAttributes.CanBuild || !unitAttributes.IsOperableBuilder)
                {
                    return;
                }

                // Duplicates are detected by build ability, comparing against each produceable's
                // Produce.Self.
                if (HasProduceableForAbility(unitAttributes.BuildAbility, produceables))
                {                  
                    return;
                }

                // The element is reserved before the entry lookup. A type with no matching entry
                // therefore leaves a reserved produceable with a null entry and no ability.
                var produceable = produceables.Reserve();

                // The entry is chosen from the type's tags (see GetProduceableEntry).
                produceable.Entry = GetProduceableEntry(selection, unitAttributes.Tags);

                if (produceable.Entry == null)
                {
                    return;
                }

                var blueprint = unitAttributes.Mobile.Embryo;
                produceable.Blueprint = blueprint;
                // Starts as the entry's proportion. CalculateNormalisationFactor later divides it
                // by the entry's total.
                produceable.TargetProportion = produceable.Entry.Proportion;

                // The population cost comes from the first state data the blueprint contains,
                // checked in the order teamed movable, movable, grounded, ship. With none of
                // these, the cost is 0.
                produceable.PopulationCost = blueprint.ContainsType<TeamedMovableStateData>()
                    ? blueprint.GetElement<TeamedMovableStateData>().PopulationCost
                    : blueprint.ContainsType<MovableStateData>()
                        ? blueprint.GetElement<MovableStateData>().PopulationCost
                        : blueprint.ContainsType<GroundedStateData>()
                            ? blueprint.GetElement<GroundedStateData>().PopulationCost
                            : blueprint.ContainsType<ShipStateData>()
                                ? blueprint.GetElement<ShipStateData>().PopulationCost
                                : 0;

                // Cleared first because AddRange appends, and a pooled produceable holds four
                // int.MinValue slots from its release.
                produceable.ResourcesCost.Clear();
                produceable.ResourcesCost.AddRange(unitAttributes.BuildCost.Amount);
                produceable.ProduceAbility = unitAttributes.BuildAbility.Produce;
                // The first tag stands for the type; an untagged type gets Tag.Default.
                produceable.Tag = unitAttributes.Tags.Count != 0 ? unitAttributes.Tags[0] : Tag.Default;
            });

            // Accepted building types are taken when they can enqueue and their build ability is
            // new.
            AcceptedBuildings.ForEach(commanderComponent, buildingAttributes =>
            {
                if (!buildingAttributes.CanEnqueue)
                {
                    return;
                }

                if (HasProduceableForAbility(buildingAttributes.BuildAbility, produceables))
                {
                    return;
                }

                var produceable = produceables.Reserve();

                produceable.Entry = GetProduceableEntry(selection, buildingAttributes.Tags);

                if (produceable.Entry == null)
                {
                    return;
                }

                var blueprint = buildingAttributes.Embryo;
                produceable.Blueprint = blueprint;
                produceable.TargetProportion = produceable.Entry.Proportion;
                // A building reads its population cost only from static state data, and 0 without
                // it.
                produceable.PopulationCost = blueprint.ContainsType<StaticStateData>() ? blueprint.GetElement<StaticStateData>().PopulationCost : 0;

                produceable.ResourcesCost.Clear();
                produceable.ResourcesCost.AddRange(buildingAttributes.BuildCost.Amount);
                produceable.ProduceAbility = buildingAttributes.BuildAbility.Produce;
                produceable.Tag = buildingAttributes.Tags.Count != 0 ? buildingAttributes.Tags[0] : Tag.Default;

                // Register a few production slots for this building entity
                var numberOfSlotsToReserve = buildingAttributes.NumberProductionSlots;

                // Each production slot of the building type adds one slot pointing at this
                // produceable and raises its entry's total by one. For example, a type with 3
                // slots adds 3 to the total.
                for (var i = 0; i < numberOfSlotsToReserve; i++)
                {
                    var productionSlot = productionSlots.Reserve();

                    productionSlot.Entity = blueprint;
                    productionSlot.Produceable = produceable;

                    produceable.Entry.Total++;

                    // Each slot copies all of the building type's tags.
                    productionSlot.AcceptedTags.AddRange(buildingAttributes.Tags.Tags);
                }
            });

            // Nothing to build
            return produceables.Count != 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool HasProduceableForAbility(
            AbilityAttributes abilityAttributes, 
            PooledCollectionScratchpad<Produceable> produceables)
        {
            // True at the first produceable whose ability matches; produceables without an ability
            // never match.
            return produceables.EnumerateAll<AbilityAttributes>(
                in abilityAttributes,
                static (in AbilityAttributes attributes, Produceable produceable) => 
                    produceable.ProduceAbility != null && attributes.Equals(produceable.ProduceAbility.Self));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SelectBestProduceable(
            Entity<Sim> entity,
            AIArmySpecificationTier specificationTier,
            PooledCollectionScratchpad<Produceable> produceables,
            PooledCollectionScratchpad<ProductionSlot> productionSlots)
        {
            // Re-points each produceable to an entry whose tag index equals its own tag, or to any
            // entry tagged Any. Because entries are visited in order, a later matching entry
            // overwrites an earlier one.
            specificationTier.Entries.ForEach(produceables, static (entry, produceables) =>
            {
                produceables.ForEach(produceable =>
                {
                    if (entry.Produceable != Tag.Any && produceable.Tag.Index != entry.Produceable)
                    {
                        return;
                    }

                    produceable.Entry = entry;
                });
            });

            // Nothing to be done here
            if (mProducableTypes.Count == 0)
            {
                // The pruning below looks up a type list by entry index, so with no lists the
                // selection ends here without scoring.
                return;
            }

            // Dynamic membership of produceables based on unlocked tags
            produceables.RemoveAll(
                (specificationEntries: specificationTier.Entries, selection: this), 
                static (context, produceable) => 
                    // If targeted entry is null or target proportion is 0
                    (produceable.Entry == null || produceable.Entry.Proportion == Real.Zero) ||
                    // If the targeted entry has no members (this is ok during the pruning stage)
                    (!context.specificationEntries.TryFind(produceable.Entry, out int entryIndex) || context.selection.mProducableTypes[entryIndex].Count == 0));

            // Entry totals are reset and recounted as the number of produceables that point at
            // each entry by reference. This replaces the slot-based totals from extraction; for
            // example, two produceables on an entry give a total of 2.
            specificationTier.Entries.ForEach(produceables, static (entry, produceables) =>
            {
                entry.Total = default;
                produceables.ForEach(produceable =>
                {
                    if (ReferenceEquals(entry, produceable.Entry))
                    {
                        // Totals are recounted on every call.
                        // InitializeWorldState overwrites them only when a tracker reporter
                        // exists.
                        entry.Total++;
                    }
                });
            });

            var population = entity.GetComponent<AIPopulationComponent>();
            var resources = entity.GetComponent<AIResourceComponent>();

            // Resources and population
            mProductionWorldState.Reset();

            // Sets the tiers, any tracked counts and the owned-type resource tally. The free
            // amounts assigned next overwrite slots 0, 2 and 3.
            InitializeWorldState(
                entity,
                specificationTier,
                mProductionWorldState,
                mGameAttributes,
                mEntityTrackerReporter);

            // Free resources calculation
            mProductionWorldState.Resources[0] = resources.Currency;
            // Slot 1 is not assigned here, so it keeps whatever InitializeWorldState left in it.
            mProductionWorldState.Resources[2] = resources.Energy;
            mProductionWorldState.Resources[3] = resources.Resources;

            // Population and cap come from the AI population component.
            mProductionWorldState.Population = population.Population;
            mProductionWorldState.PopulationCap = population.PopulationCap;

            // All produceable are technologically available
            produceables.ForEach(produceable =>
            {
                // Available is not reset in this method, so each call adds one per remaining
                // produceable on top of the previous value.
                produceable.Entry.Available++;
            });

            // Scores for produceables
            mProduceableScoreScratchpad.ValidateIsEmpty();

            // Scores are appended in produceable order, so each score's Index is its produceable's
            // position.
            ScoreProduceables(entity, specificationTier, produceables, productionSlots, mProduceableScoreScratchpad);

            // Index of the top score after sorting. It remains the winner when no score is
            // affordable.
            var winner = 0;

            var scores = mProduceableScoreScratchpad;

            // Nothing was scored
            if (scores.Count == 0)
            {
                return;
            }

            scores.Sort(AIInfrastructureProcessor.ProduceableScoreComparer.kDefaultComparer);

            // The scores run highest first. The first one whose costs fit every resource slot and
            // whose population fits under the cap wins. For example, with population 48 and cap
            // 50, a cost of 2 fits but 3 does not.
            for (var i = 0; i < scores.Count; i++)
            {
                var score = scores[i];
                var produceable = produceables[score.Index];

                // world.state == world.resources
                if (produceable.ResourcesCost.TrueForAll(mProductionWorldState.Resources,
                        static (resourceCost, resources, i) => resourceCost <= resources[i]) &&
                    (mProductionWorldState.Population + produceable.PopulationCost <= mProductionWorldState.PopulationCap))
                {
                    winner = i;

                    break;
                }
            }

            // Nothing can be produced
            var winnerProduceable = produceables[scores[winner].Index];

            // Cleared here so that the next call's emptiness validation passes.
            scores.Clear();

            // The resource check is repeated because the fallback winner may be unaffordable. A
            // winner that fails it queues nothing.
            if (winnerProduceable.ResourcesCost.HasAny(mProductionWorldState.Resources,
                    (rc, mr, i) => rc > mr[i]))
            {
                return;
            }

            // The winner is queued as a production task with priority one, together with its
            // dependencies.
            _ = TryProduceAbility(entity, winnerProduceable.ProduceAbility.Self, Real.One, 
                entity.GetComponent<AIInfrastructureComponent>().Attributes.InfrastructureAI.GlobalAIInfrastructureAttributes, 
                entity.GetComponent<TaskBoardComponent>());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ScoreProduceables(
            Entity<Sim> entity,
            AIArmySpecificationTier specificationTier,
            PooledCollectionScratchpad<Produceable> produceables,
            PooledCollectionScratchpad<ProductionSlot> productionSlots,
            Collection<ProduceableScore> scores)
        {
            // One score per produceable, its Index being the produceable's position.
            for (var i = 0; i < produceables.Count; i++)
            {
                var score = new ProduceableScore();
                score.Index = i;

                scores.Add(score);
            }

            // Also rewrites every produceable's target proportion, so it has to run before the
            // composition scores are read.
            var normalisationFactor = CalculateNormalisationFactor(
                specificationTier,
                produceables);

            const int kMaxProductionValue = 200;

            for (var i = 0; i < scores.Count; i++)
            {
                ref var produceableScore = ref scores[i];
                var produceable = produceables[produceableScore.Index];

                produceableScore.ProportionScore = GetArmyCompositionScore(produceable, normalisationFactor, mProductionWorldState, specificationTier);
                produceableScore.ProductionSlotScore = GetProductionSlotScore(produceable, productionSlots);
                produceableScore.ResourceScore = GetResourcesScore(produceable, mProductionWorldState);
                // The tracker reporter is passed as the tracker collection. Without one, default
                // is passed and the variety score is one.
                produceableScore.VarietyScore = GetVarietyScore(produceable, mProductionWorldState, mEntityTrackerReporter != null
                    ? mEntityTrackerReporter
                    : default);
                produceableScore.PopulationScore = GetPopulationScore(produceable, mProductionWorldState);
                // Lower population costs score higher: (200 minus cost) divided by the max tech
                // tier, in integer arithmetic. For example, cost 20 with max tier 3 gives 60. A
                // max tier of zero makes the division throw.
                produceableScore.TechTierScore = (kMaxProductionValue - produceable.PopulationCost) / mProductionWorldState.MaxTechTier;

                // Below the max tier, the tech score is scaled by one minus the population score
                // over the factor. For example, 60 × (1 − 0.2 / 2) = 54.
                if (mProductionWorldState.CurrentTechTier != mProductionWorldState.MaxTechTier)
                {
                    var normalizedPopulationRatio =
                        Real.Divide(produceableScore.PopulationScore, normalisationFactor);

                    var invertedNormalizedPopulationRatio =
                        Real.Subtract(Real.One, normalizedPopulationRatio);

                    produceableScore.TechTierScore = Real.Multiply(produceableScore.TechTierScore, invertedNormalizedPopulationRatio);
                }

                // The total is the unweighted sum of the six parts.
                produceableScore.Score = Real.Sum(
                    produceableScore.ProportionScore,
                    produceableScore.ProductionSlotScore,
                    produceableScore.ResourceScore,
                    produceableScore.VarietyScore,
                    produceableScore.PopulationScore,
                    produceableScore.TechTierScore);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ProduceBest(
            Entity<Sim> entity,
            PooledCollectionScratchpad<Produceable> produceables,
            PooledCollectionScratchpad<ProductionSlot> productionSlots,
            Collection<ProduceableScore> scores)
        {

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Real GetArmyCompositionScore(
            Produceable produceable,
            Real normalisationFactor,
            ProductionWorldState worldState,
            AIArmySpecificationTier specificationTier)
        {
            // Numerator: the target proportion (already divided by its entry's total) times the
            // tier weight. For example, proportion 0.5, weight 2, resources summing to 100 and
            // factor 2 give 1 / 200 = 0.005.
            var numerator = produceable.TargetProportion * specificationTier.Weight;
            var denominatorPrimary = worldState.Resources.TotalSum().ToQ64();
            var denominatorSecondary = normalisationFactor;

            // A zero resource total scores zero; the factor itself is at least 1 by construction.
            if (denominatorPrimary == Real.Zero)
            {
                return Real.Zero;
            }

            return (numerator / (denominatorPrimary * denominatorSecondary));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Real GetProductionSlotScore(Produceable produceable, PooledCollectionScratchpad<ProductionSlot> productionSlots)
        {
            // Every slot is scanned. The score is one when any slot belongs to this produceable
            // and zero otherwise, so unit types, which get no slots, score zero.
            var productionSlotsAbleToProduceCount = 0;

            foreach (var productionSlot in productionSlots)
            {
                if (ReferenceEquals(productionSlot.Produceable, produceable))
                {
                    productionSlotsAbleToProduceCount++;
                }
            }

            return productionSlotsAbleToProduceCount != 0 ? Real.One : Real.Zero;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Real GetResourcesScore(Produceable produceable, ProductionWorldState worldState)
        {
            var state = worldState.Resources;

            // Slot 1 is excluded from the distance; the summed absolute gaps are divided by the
            // total, and a zero total scores zero.
            if (state.TotalSum() == 0)
            {
                return Real.Zero;
            }

            // The gaps between cost and holding in slots 0, 2 and 3 are summed and divided by the
            // total of all four slots, and the result is subtracted from one.
            return Real.One - (
                Real.Abs(produceable.ResourcesCost[0] - state[0]) +
                Real.Abs(produceable.ResourcesCost[2] - state[2]) +
                Real.Abs(produceable.ResourcesCost[3] - state[3])) / state.TotalSum();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Real GetVarietyScore(
            Produceable produceable, 
            ProductionWorldState worldState,
            EntityTrackerInfoCollection entityTrackerCollection)
        {
            // Without a tracker collection, or when the entry's tag has no tracker info, the score
            // is one.
            var producableTagsIndex = entityTrackerCollection != null
                ? entityTrackerCollection.GetEntityTrackerInfoIndexForType(produceable.Entry.Produceable)
                : -1;

            if (producableTagsIndex != -1)
            {
                var count01 = default(Distance);

                // The callback sets the count; a null result counts as zero.
                entityTrackerCollection.GetEntityTrackerInfoOfType(producableTagsIndex, producableTags =>
                {
                    count01 = producableTags != null
                        ? producableTags.Count
                        : Distance.Zero;
                });

                // Dividing by one leaves the count unchanged, so the score is the tracked count
                // itself.
                return (Real)count01 / Real.One;
            }

            return Real.One;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Real GetPopulationScore(Produceable produceable, ProductionWorldState productionWorldState)
        {
            // Free population is cap minus current. With no room left the score is zero.
            if (productionWorldState.PopulationCap == productionWorldState.Population)
            {
                return Real.Zero;
            }

            // Cost over free population. For example, cost 4 with population 40 and cap 50 gives
            // 0.4. Only exact equality of cap and population is guarded.
            return (Real)produceable.PopulationCost / (Real)(productionWorldState.PopulationCap - productionWorldState.Population);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void InitializeWorldState(
            Entity<Sim> entity,
            AIArmySpecificationTier selection,
            ProductionWorldState productionWorldState,
            GameAttributes gameAttributes,
            EntityTrackerReporter entityTrackerReporter)
        {
            productionWorldState.CurrentTechTier = entity.GetComponent<AICurrentTierComponent>().CurrentTier;
            // The max tier comes from the game attributes' tier, not from the army tier list.
            productionWorldState.MaxTechTier = gameAttributes.Tier;

            var specificationEntries = selection.Entries;

            // Tracked counts are read only when a reporter exists. An entry whose tag is not
            // tracked keeps its totals.
            if (entityTrackerReporter != null)
            {
                specificationEntries.ForEach(specificationEntries, (specificationEntries, specificationEntry) =>
                {
                    var producableTags = specificationEntry.Produceable;
                    var producableTagsIndex = entityTrackerReporter.GetEntityTrackerInfoIndexForType(producableTags);

                    if (producableTagsIndex == -1)
                    {
                        return;
                    }

                    var counts = default(Distance);

                    entityTrackerReporter.GetEntityTrackerInfoOfType(producableTagsIndex, producableTags =>
                    {
                        counts = producableTags != null
                            ? producableTags.Count
                            : Distance.Zero;
                    });

                    // Available becomes the number of entries in the tier, and Total becomes the
                    // tracked count.
                    specificationEntry.Available = specificationEntries.Count;
                    specificationEntry.Total = counts;
                });
            }

            // Tallies the resources of the owned types into the world state's resource slots,
            // reading each type's resource at the slot index.
            entity
                .GetComponent<PlayerCommanderComponent>()
                .Info
                .Attributes
                .OwnedTypes
                .TallyLocalOwnedTypesKind(static (attr, i) => attr.Resources[i], productionWorldState.Resources);

            // Stores the tracked count of the default tag into PopulationTag[0]. A value that is
            // not a Real stores zero.
            entity.GetComponent<EntityTrackerInfoComponent>().EntityTrackerInfoContainer
                .GetEntityTrackerInfoOfType<Tag, Real>(
                    Tag.Default.Index,
                    productionWorldState.PopulationTag,
                    static (tag, state) =>
                {
                    state[0] = tag switch
                    {
                        Real count => (int)count,
                        _ => default
                    };
                });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Real CalculateNormalisationFactor(
            AIArmySpecificationTier selection,
            PooledCollectionScratchpad<Produceable> produceables)
        {
            var composition = Real.Zero;

            // For each entry, each produceable on it gets the entry's proportion divided by the
            // entry's total (zero when the total is zero). The factor is the sum of these plus
            // one. For example, proportion 0.6 with total 3 on two produceables gives 0.2 each and
            // a factor of 1.4. The proportion is recomputed from the entry each time, so repeated
            // calls do not compound.
            foreach (var entry in selection.Entries)
            {
                foreach (var totalForProduceableTag in produceables)
                {
                    if (entry == totalForProduceableTag.Entry)
                    {
                        totalForProduceableTag.TargetProportion = totalForProduceableTag.Entry.Total != 0
                            ? totalForProduceableTag.Entry.Proportion / new Real(totalForProduceableTag.Entry.Total)
                            : Real.Zero;

                        composition += totalForProduceableTag.TargetProportion;
                    }
                }
            }

            return composition + Real.One;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static AIArmySpecificationEntry GetProduceableEntry(
            AIArmySpecificationTier selection,
            TagsAttributes tagsAttributes)
        {
            // The first tag picks the starting entry. A type whose first tag matches no entry gets
            // none, even when later tags would match.
            var produceableType = tagsAttributes.Count != 0
                ? tagsAttributes[0]
                : Tag.Default;

            var entry = selection.Entries.Find(produceableType.Index,
                static (id, entry) => entry.Produceable.Equals(id));

            if (entry == null)
            {
                return default;
            }

            // A later tag replaces the entry only when its entry's proportion is at least the
            // current one, so ties go to the later tag. For example, proportions 0.2, 0.5 and 0.5
            // end on the third tag's entry.
            for (var i = 1; i < tagsAttributes.Count; i++)
            {
                var tag = tagsAttributes[i];
                var tagEntry = selection.Entries.Find(tag.Index,
                    static (id, entry) => entry.Produceable.Equals(id));

                if (tagEntry == null)
                {
                    continue;
                }

                if (!Real.GreaterThanOrEqual(tagEntry.Proportion, entry.Proportion))
                {
                    continue;
                }

                entry = tagEntry;
            }

            return entry;
        }

        #endregion

        #region IUse<RTSGameMap> Implementation

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<RTSGameMap>.Bind(RTSGameMap service)
        {
            mRTSGameMap = service;

            // Every current infrastructure commander gets the map's bounding box as its query
            // bounds. Commanders created after the bind are not updated here.
            Produceables.ForEach(this, static (infrastructureProcess, c) => 
            {
                ref var attributes = ref c.GetComponent<AIInfrastructureComponent>().Attributes;

                var bounds = infrastructureProcess.mRTSGameMap.GetMapBounds().BoundingBox;
                attributes.InfrastructureAI.Query.QueryBounds = bounds;
            });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<RTSGameMap>.Unbind(RTSGameMap service)
        {
            
        }

        #endregion

        #region IUse<GameAttributes> Implementation

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<GameAttributes>.Bind(GameAttributes service)
        {
            mGameAttributes = service;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<GameAttributes>.Unbind(GameAttributes service)
        {
            mGameAttributes = default;
        }

        #endregion

        #region IUse<ReporterService>

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<ReporterService>.Bind(ReporterService service)
        {
            mReporterService = service;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<ReporterService>.Unbind(ReporterService service)
        {
            mReporterService = default;
        }

        #endregion

        #region Event Handlers

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AICommanderCreatedEventHandler(AICommanderCreatedEvent ev)
        {
            // The AI commander gets its infrastructure: the build order of its AI's data (the
            // first), its own copy of the build state with the order's rules and its army tiers,
            // its build queue and the player side the build order reads.
            var commander = ev.Entity;
            // Invalid commanders and those that already have an infrastructure are ignored, so a
            // repeated event adds nothing.
            if (!commander.IsValid || commander.HasComponent<AIInfrastructureComponent>())
            {
                return;
            }

            // Reuses the infrastructure component prepared on the commander's extra component when
            // there is one.
            var infrastructureComponent = commander.GetComponent<AICommanderExtraComponent>()?.AIInfrastructureComponent ?? new AIInfrastructureComponent();
            AIBuildOrderAttributes buildOrder = null;
            var buildOrders = mGameAttributes?.AIAttributes?.Value?.BuildOrderAttributes;
            // Takes the first non-null build order. Missing AI attributes leave it null.
            for (var i = 0; buildOrders != null && i < buildOrders.Length && buildOrder == null; ++i)
            {
                buildOrder = buildOrders[i]?.Value;
            }
            infrastructureComponent.BuildAttributes = buildOrder;

            var globalBuildAttributes = infrastructureComponent.Attributes.InfrastructureAI.GlobalAIInfrastructureAttributes;
            // The rule list is rebuilt from the build order, skipping null rules. With no build
            // order it stays empty, which turns the build order pass off for this commander.
            globalBuildAttributes.AIBuildRulesList.Clear();
            if (buildOrder?.Rules != null)
            {
                for (var i = 0; i < buildOrder.Rules.Length; ++i)
                {
                    if (buildOrder.Rules[i] != null)
                    {
                        globalBuildAttributes.AIBuildRulesList.Add(buildOrder.Rules[i]);
                    }
                }
            }
            // Interval, max mining tier and max army size come from the data's global attributes
            // when present; otherwise the component keeps its values.
            var dataGlobalBuildAttributes = mGameAttributes?.AIAttributes?.Value?.GlobalInfrastructureAttributes?.Value;
            if (dataGlobalBuildAttributes != null)
            {
                globalBuildAttributes.IntervalBetweenBuildRules = dataGlobalBuildAttributes.IntervalBetweenBuildRules;
                globalBuildAttributes.MaxMiningTier = dataGlobalBuildAttributes.MaxMiningTier;
                globalBuildAttributes.MaxArmySize = dataGlobalBuildAttributes.MaxArmySize;
            }

            // Only the first roster's army specification is used.
            var armySpecification = buildOrder?.Rosters != null && buildOrder.Rosters.Length > 0 ? buildOrder.Rosters[0]?.ArmySpecification?.Value : null;
            infrastructureComponent.ArmySpecificationsAttributes = armySpecification;
            if (armySpecification?.ArmySpecificationTiers != null)
            {
                infrastructureComponent.Attributes.ArmyTiers.Tiers = armySpecification.ArmySpecificationTiers;
            }
            // Pads the resource list with zeros up to four slots; a longer list is left as it is.
            for (var i = infrastructureComponent.Attributes.Resources.Count; i < 4; ++i)
            {
                infrastructureComponent.Attributes.Resources.Add(0);
            }

            // Adds the infrastructure together with the components the passes read from the
            // commander: build queue, tier, scout, player index and player commander.
            commander.AddComponent(infrastructureComponent);
            commander.AddComponent(new BuildQueueComponent());
            commander.AddComponent(new AICurrentTierComponent());
            commander.AddComponent(new AIScoutComponent());
            commander.AddComponent(new PlayerIndexComponent { PlayerIndex = new PlayerIndex(commander) });
            var playerCommanderComponent = new PlayerCommanderComponent();
            playerCommanderComponent.Info.Commander = commander;
            // The commander's id becomes the player commander index, which constructed buildings
            // take as their player index on creation.
            playerCommanderComponent.Info.Index = commander.Id;
            commander.AddComponent(playerCommanderComponent);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void EntityLifetimeStageEventHandler(EntityLifetimeStageEvent<Sim> ev)
        {
            // Acts only when an entity with a player commander component is created.
            if (ev.Stage != LifetimeStage.Created)
            {
                return;
            }

            if (!ev.Entity.HasComponent<PlayerCommanderComponent>())
            {
                return;
            }

            var commanderEntity = ev.Entity;

            var playerCommanderComponent = commanderEntity.GetComponent<PlayerCommanderComponent>();
            var buildingOwner = SimUtils.GetPlayerEntityEntity(commanderEntity, mEntityProcess);

            // The deferral stays open for the rest of the handler and is disposed when it returns.
            using var deferral = mEntityProcess.World.CreateDeferral();

            // Constructed buildings owned by the commander's player entity are handed to the
            // commander. Each takes its index, has the matching death listener slots cleared, and
            // joins its owned types.
            StructureTypes.Buildings.Constructed.ForEach(playerCommanderComponent, (playerCommanderComponent, constructedBuilding) =>
            {
                var buildingComponent = constructedBuilding.GetComponent<BuildingComponent>();

                if (buildingComponent.OwnerIndex != buildingOwner.Id)
                {
                    return;
                }

                buildingComponent.PlayerIndex = playerCommanderComponent.Info.Index;
                var playerDeathListenerComponent = constructedBuilding.GetComponent<PlayerDeathListenerComponent>();
                // Listener slots equal to the new player index are set to zero.
                for (var i = 0; i < playerDeathListenerComponent.Players.Length; ++i)
                {
                    if (playerDeathListenerComponent.Players[i] == buildingComponent.PlayerIndex)
                    {
                        playerDeathListenerComponent.Players[i] = 0;
                    }
                }

                playerCommanderComponent.IsAddBuildingToTypeCollectionDeferred = true;
                playerCommanderComponent.AddBuildingToTypes(constructedBuilding);
            });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitializeBuildingPlacementAngleOffset(Entity<Sim> entity, AIInfrastructureComponent infrastructureComponent)
        {
            using var deferral = mEntityProcess.World.CreateDeferral();

            // Every building in each structure container the commander owns gets an anchor angle
            // offset between its min and max, drawn with the commander entity's random source.
            entity
                .GetComponent<PlayerCommanderComponent>()
                .Info
                .Attributes
                .OwnedTypes
                .GetGenericContainerOfKind<StructureKind>()
                .ForEachType<IContainerType>(entity, static (entity, containerType) =>
                {
                    containerType.ForEach(entity, static (entity, buildingEntity) =>
                    {
                        buildingEntity.ForEach(entity,
                            static (entity, buildingEntity) =>
                            {
                                var buildingTracking = buildingEntity.GetComponent<BuildingTrackingComponent>();

                                // For example, min 10 and max 30 give 10 plus ApproximateRand
                                // scaled over 20.
                                buildingTracking.ComputedAnchorAngleOffset = buildingTracking.MinAnchorAngleOffset + (buildingTracking.MaxAnchorAngleOffset - buildingTracking.MinAnchorAngleOffset).ApproximateRand(entity.Random);
                            });
                    });
                    return false;
                });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitializeHQAncor(Entity<Sim> entity, Entity<Sim> commanderEntity)
        {
            if (!entity.HasComponent<BuildingComponent>())
            {
                return;
            }

            var buildingComponent = entity.GetComponent<BuildingComponent>();
            if (buildingComponent.OwnerIndex != commanderEntity.Id)
            {
                return;
            }

            var infrastructureComponent = commanderEntity.GetComponent<AIInfrastructureComponent>();
            if (!infrastructureComponent.HQHasEstablished && buildingComponent.Tags.Has(Tag.HQ))
            {
                infrastructureComponent.HQHasEstablished = true;
                infrastructureComponent.HQEntity = entity;

                for (int i = 0; i < infrastructureComponent.AnchorEntities.Count; i++)
                {
                    var anchorEntity = infrastructureComponent.AnchorEntities[i];
                    if (!anchorEntity.IsAlive)
                    {
                        continue;
                    }

                    var buildingTrackingComponent = anchorEntity.GetComponent<BuildingTrackingComponent>();

                    buildingTrackingComponent.Anchor = entity;

                    var positionComponent = anchorEntity.GetComponent<PositionComponent>();
                    positionComponent.Position2 = entity.GetComponent<PositionComponent>().Position2;

                    AIHelper.ComputeBuildingPosition(anchorEntity, buildingComponent.Unit.Radius, mRTSGameMap, mGameAttributes);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void InitializeMaxTechTier(Entity<Sim> entity, AIInfrastructureComponent infrastructureComponent)
        {
            var playerIndexComponent = entity.GetComponent<PlayerIndexComponent>();
            // Runs only while the commander's player entity is alive. The first build rule whose
            // built type carries the experimental tag sets the experimental check target, and the
            // search stops there.
            if (SimUtils.GetPlayerEntityEntity(entity, playerIndexComponent.PlayerIndex).IsAlive)
            {
                ref var globalAIInfrastructureAttributes = ref infrastructureComponent.Attributes.InfrastructureAI.GlobalAIInfrastructureAttributes;

                for (int i = 0; i < globalAIInfrastructureAttributes.AIBuildRulesList.Count; ++i)
                {
                    var ability = globalAIInfrastructureAttributes.AIBuildRulesList[i].Ability;
                    if (ability == null || ability.Built == null)
                    {
                        continue;
                    }

                    var tags = ability.Built.Tags;
                    if (tags != null && tags.Has(Tag.Experimental))
                    {
                        globalAIInfrastructureAttributes.ExperimentalCheckTaskTarget = ability.Built.Target;
                        break;
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GameStartEventHanlder(GameStartEvent ev)
        {
            // Angle offsets are drawn here and again in the infrastructure loop below over the
            // same commanders, so the later draw is the one that remains.
            Produceables.ForEach(infraStructureProcessor: this,
                static (infraStructureProcessor, _, commanderEntity, _, _) =>
                {
                    infraStructureProcessor.InitializeBuildingPlacementAngleOffset(commanderEntity, commanderEntity.GetComponent<AIInfrastructureComponent>());
                });

            // Every death listener slot of each experimental building is set to zero at game
            // start.
            Entities.Buildings.ForEach(infrastructureProcess: this,
                static (infrastructureProcessor, buildingEntity) =>
                {
                    if (buildingEntity.GetComponent<BuildingComponent>().Tags.HasAny(Tag.Experimental, static (tag, experimentalTag) => tag == experimentalTag))
                    {
                        var playerDeathListenerComponent = buildingEntity.GetComponent<PlayerDeathListenerComponent>();
                        for (var i = 0; i < playerDeathListenerComponent.Players.Length; ++i)
                        {
                            if (playerDeathListenerComponent.Players[i] != 0)
                            {
                                playerDeathListenerComponent.Players[i] = 0;
                            }
                        }
                    }
                });

            // These functions require a spatial index.
            Infrastructures.ForEach(this, static (infraStructureProcessor, c) => 
            {
                var infrastructureComponent = c.GetComponent<AIInfrastructureComponent>();
                // Sets the experimental check target before the anchors are placed.
                InitializeMaxTechTier(c, infrastructureComponent);

                infraStructureProcessor.InitializeBuildingPlacementAngleOffset(c, infrastructureComponent);
                // Each live anchor is moved to the commander's attachment embryo position,
                // anchored to the commander, and repositioned using the commander's unit radius.
                infrastructureComponent.AnchorEntities.ForEach(c, 
                    (commanderEntity, _, entity) =>
                    {
                        if (!entity.IsAlive)
                        {
                            return;
                        }

                        entity.GetComponent<PositionComponent>().Position2 = commanderEntity.GetComponent<AttachmentTrackingComponent>().Embryo.Position2;

                        var buildingTrackingComponent = entity.GetComponent<BuildingTrackingComponent>();
                        buildingTrackingComponent.Anchor = commanderEntity;

                        AIHelper.ComputeBuildingPosition(entity, commanderEntity.GetComponent<UnitComponent>().Radius, infraStructureProcessor.mRTSGameMap, infraStructureProcessor.mGameAttributes);
                    });
            });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CollectAnchorEntityList(Entity<Sim> entity, Collection<Entity<Sim>> anchorEntities)
        {
            var commanderEntity = entity.GetComponent<PlayerCommanderComponent>().Info.Commander;

            if (commanderEntity.IsAlive)
            {
                anchorEntities.Add(commanderEntity);
            }

            entity.GetComponent<BuildingComponent>()
                .ThisStateManager
                .ForEach(anchorEntities, 
                    static (anchorEntities, stateManager) =>
                    {
                        stateManager.TryGet<StaticState<Sim>>(default, anchorEntities,
                            static (anchorEntities, _, staticState) =>
                            {
                                anchorEntities.Add(staticState.Embryo);
                            });
                    });

            entity.GetComponent<MovableComponent>()
                .ThisStateManager
                .ForEach(anchorEntities, 
                    static (anchorEntities, stateManager) =>
                    {
                        stateManager.TryGet<GroundedState<Sim>>(default, anchorEntities,
                            static (anchorEntities, _, groundedState) =>
                            {
                                anchorEntities.Add(groundedState.Embryo);
                            });
                    });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void UpdateHQAnchorEntity(Entity<Sim> entity, Collection<Entity<Sim>> anchorEntities)
        {
            if (!entity.IsAlive)
            {
                return;
            }

            var commanderEntity = entity.GetComponent<PlayerCommanderComponent>().Info.Commander;

            if (!commanderEntity.HasComponent<AIInfrastructureComponent>())
            {
                return;
            }

            var infrastructureComponent = commanderEntity.GetComponent<AIInfrastructureComponent>();

            if (infrastructureComponent.HQEntity.IsAlive || infrastructureComponent.HQHasEstablished)
            {
                return;
            }

            entity.GetComponent<BuildingComponent>()
                .ThisStateManager
                .TryGet<RoostedState<Sim>>(default,
                    (commanderEntity, anchorEntities),
                    static (context, _, roostedState) =>
                    {
                        UpdateHQAnchorEntity(context.commanderEntity, roostedState.BuildingEntity, context.anchorEntities);
                    });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void UpdateHQAnchorEntity(Entity<Sim> commanderEntity, Entity<Sim> hqEntity, Collection<Entity<Sim>> anchorEntities) 
        {
            var infrastructureComponent = commanderEntity.GetComponent<AIInfrastructureComponent>();
            infrastructureComponent.HQEntity = hqEntity;
            infrastructureComponent.HQHasEstablished = true;

            for (int i = 0; i < anchorEntities.Count; i++)
            {
                var anchorEntity = anchorEntities[i];
                if (!anchorEntity.IsAlive)
                {
                    continue;
                }

                var buildingTrackingComponent = anchorEntity.GetComponent<BuildingTrackingComponent>();
                if (buildingTrackingComponent.Anchor != default)
                {
                    continue;
                }

                buildingTrackingComponent.Anchor = hqEntity;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TierTechUpdatedEventHandler(TierTechUpdatedEvent ev)
        {
            var tieredRosterComponent = ev.Entity.GetComponent<TierTechComponent<Sim>>();
            // Ignored when the roster's tier is above the event's tier level or it has no tier
            // tech type.
            if (tieredRosterComponent.Tier > ev.TierLevel || tieredRosterComponent.TierTechType.IsNull)
            {
                return;
            }
            // A pooled probe over player commander entities is searched for the event's entity. It
            // returns to its pool when the using scope ends.
            using var probe = Probe.Pool.Get(Probe.Create().Use(mEntityProcess.World.Entities.All.Query.Include<PlayerCommanderComponent>().Build()));
            probe.Object.Find(ev.Entity);
            var count = probe.Object.Results.Count;
            for (var i = 0; i < count; ++i)
            {
                var commanderEntity = probe.Object.Results[i];

                // A second pooled probe, this time over tech tree entities, is searched for each
                // commander found.
                using var probe02 = Probe.Pool.Get(Probe.Create().Use(mEntityProcess.World.Entities.All.Query.Include<TechTreeAttributesComponent>().Build()));
                probe02.Object.Find(commanderEntity);
                var thisCount = probe02.Object.Results.Count;
                for (var j = 0; j < thisCount; ++j)
                {
                    var research = probe02.Object.Results[j].GetComponent<ResearchComponent>();
                    // Only research whose tech for the tier type sits exactly one tier above the
                    // roster applies; for example, roster tier 2 takes tier 3 tech.
                    if (!research.Tech.TryGet(tieredRosterComponent.TierTechType.Index, out var value) || value.ValuesAs<IValuesAs<TechAttributes>>().Values.Tier != tieredRosterComponent.Tier + 1)
                    {
                        continue;
                    }

                    ref var ownedTypes = ref commanderEntity.GetComponent<PlayerCommanderComponent>().Info.Attributes.OwnedTypes;
                    var playerIndexComponent = commanderEntity.GetComponent<PlayerIndexComponent>();

                    // One deferral per applicable research entry, disposed at the end of that
                    // iteration. Its strategy switches to queue after the modifiers are applied.
                    using var deferral = mEntityProcess.World.CreateDeferral();

                    // For each tech type, the source commander's initialized containers across all
                    // tag owner indices are copied, kind by kind, into this commander's
                    // containers. An unknown kind hits the assertion.
                    foreach (var type in value.ValuesAs<IValuesAs<TechAttributes>>().Values.Types)
                    {
                        var sourcePlayerCommanderComponent = type.Source.GetComponent<PlayerCommanderComponent>();

                        for (var k = 0; k < TagsOwner.TotalCount; ++k)
                        {
                            if (sourcePlayerCommanderComponent.Info.Attributes.OwnedTypes.IsContainerInitialized(type.Tag, k))
                            {
                                sourcePlayerCommanderComponent.Info.Attributes.OwnedTypes.GetContainer(type.Tag, k).ForEach(ownedTypes, type.Tag, k, 
                                    static (ownedTypes, tag, k, type) =>
                                    {
                                        // TryAdd results are discarded.
                                        _ = type.Value.Kind switch
                                        {
                                            TypesKind.Building => ownedTypes.GetBuildingContainer(tag, k).TryAdd(type),
                                            TypesKind.Unit => ownedTypes.GetUnitContainer(tag, k).TryAdd(type),
                                            TypesKind.Doodad => ownedTypes.GetDoodadContainer(tag, k).TryAdd(type),

                                            _ => Assertion.InvalidSwitchDefaultCase<bool>(type.Value.Kind)
                                        };
                                    });
                            }
                        }
                    }

                    // Applies the tech type's modifiers to the entity behind the commander's
                    // player index.
                    playerIndexComponent.PlayerIndex.GetEntity(static (techType, value) =>
                    {
                        ref var modifiers = ref value.GetComponent<ModifiersComponent>().Modifiers;
                        modifiers.All.ApplyModifier(techType, new(), value.World.Context, value.ID.Index);
                    });
                    deferral.Strategy = SimDeferral.Strategy.Queue;

                    // Add the tech to the commander's town center.
                    var town_center = UtilityGame.TownCenter(commanderEntity, mEntityProcess.World);
                    // The tech is recorded on the town center's roster only while that town center
                    // is alive.
                    if (town_center.IsAlive)
                    {
                        town_center.GetComponent<RosterComponent>().Values.TryAdd(tieredRosterComponent.TierTechType, value);
                    }
                }
            }
        }
        #endregion

        #region Commander Queries

        /// <summary>
        /// The AI commanders with an infrastructure (the entities this processor runs on).
        /// </summary>
        private CommanderQuery Produceables => new CommanderQuery(BoundEntityProcess);

        /// <summary>
        /// Same commander set as Produceables; a new query struct is made on each access.
        /// </summary>
        private CommanderQuery Infrastructures => new CommanderQuery(BoundEntityProcess);

        /// <summary>
        /// The buildings (producers) and the builder units of the game, as the AI reads them.
        /// </summary>
        private EntityViews Entities => new EntityViews(BoundEntityProcess);

        /// <summary>
        /// The unit types and the building types a commander may make (those its player commander
        /// component lists).
        /// </summary>
        private AcceptedTypeQuery<UnitTypeAttributes> AcceptedTypes => new AcceptedTypeQuery<UnitTypeAttributes>(c => c.AcceptedUnitTypes);

        /// <summary>
        /// Building types the commander accepts, visited in list order.
        /// </summary>
        private AcceptedTypeQuery<BuildingTypeAttributes> AcceptedBuildings => new AcceptedTypeQuery<BuildingTypeAttributes>(c => c.AcceptedBuildingTypes);

        /// <summary>
        /// The structures of the game by state: the constructed buildings.
        /// </summary>
        private StructureQuery StructureTypes => new StructureQuery(BoundEntityProcess);

        /// <summary>
        /// The player entity the build order reads a commander's board through: the commander.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ReleasePlayerEntity(Entity<Sim> playerEntity)
        {
            // Nothing to give back: the player entity is the commander itself.
        }

        /// <summary>
        /// Replaces the overflow rule at the index by the first rule of the list that is no overflow
        /// rule, not chosen already and due to no task of the board; when there is none the rule
        /// stays. Either way the search ends.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool TryToFindReplacementBuildingTarget(
            ref Collection<BuildAction> buildActions,
            Entity<Sim> playerEntity,
            int numberOfOverflowBuildRules,
            int overflowBuildRuleIndex,
            int maxMiningTier,
            bool hasCheckedTaskCompleteType,
            Entity<Sim> experimentalCheckTaskTarget,
            TaskBoardComponent taskBoardComponent,
            int roomLeft,
            Collection<AIBuildRule> aiBuildRulesList,
            OwnedTypeCollection ownedTypes)
        {
            // Rules are scanned in list order, and the replacement's Index is its position in the
            // rule list.
            for (int i = 0; i < aiBuildRulesList.Count; ++i)
            {
                var candidate = aiBuildRulesList[i];
                if (candidate == null || candidate.bIsOverflowBuildRule || candidate.Ability == null)
                {
                    continue;
                }
                var chosen = false;
                for (int a = 0; a < buildActions.Count && !chosen; ++a)
                {
                    // Rules already among the chosen actions are skipped, compared by reference.
                    chosen = ReferenceEquals(buildActions[a].BuildRule, candidate);
                }
                // Rules whose ability already has a task on the board are skipped as well.
                if (chosen || taskBoardComponent.HasTask<TaskBase>(t => t.Ability == candidate.Ability, _ => true))
                {
                    continue;
                }
                // Overwrites the overflow action in place. ExecuteBestBuildActions sorts the list
                // afterwards.
                buildActions[overflowBuildRuleIndex] = new BuildAction() { BuildRule = candidate, Index = i };
                return true;
            }
            return true;
        }

        /// <summary>
        /// The commander may queue a building of the ability: its build slot rule allows more tasks
        /// for it than its board holds (no rule: any number). The board's task counts are kept as
        /// last checked.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool HasBuildSlotAvailable(
            Entity<Sim> entity,
            AbilityAttributes ability,
            AIInfrastructureComponent.BuildSlotRule buildSlotRule,
            AIInfrastructureComponent.InfrastructureQuery query,
            int[] taskBoardTaskCountsLastChecked,
            int buildingSearchCycle)
        {
            // The task board and infrastructure are fetched from the entity itself.
            var taskBoardComponent = entity.GetComponent<TaskBoardComponent>();
            var infrastructureComponent = entity.GetComponent<AIInfrastructureComponent>();
            if (taskBoardComponent == null)
            {
                return false;
            }
            if (infrastructureComponent != null)
            {
                // The board's current queue counts are recorded on the component before deciding.
                infrastructureComponent.TaskBoardTaskCountsLastChecked = taskBoardComponent.TaskQueueCounts;
            }
            // A missing rule or a non-positive maximum means no limit.
            if (buildSlotRule == null || buildSlotRule.MaximumQueuedPerAbility <= 0)
            {
                return true;
            }
            var queued = 0;
            // Counts construction tasks with this ability across all queues. For example, a
            // maximum of 2 with 2 queued gives false, and with 1 queued gives true.
            for (int i = 0; i < taskBoardComponent.Queues.Count; ++i)
            {
                var tasks = taskBoardComponent.Queues[i].Tasks;
                for (int t = 0; t < tasks.Count; ++t)
                {
                    if (tasks[t] is ConstructionTask && tasks[t].Ability == ability)
                    {
                        ++queued;
                    }
                }
            }
            return queued < buildSlotRule.MaximumQueuedPerAbility;
        }

        /// <summary>
        /// Each call snapshots the matching commanders before running the action, so actions can
        /// add or remove components without disturbing the iteration.
        /// </summary>
        private readonly struct CommanderQuery
        {
            private readonly EntityProcess<Sim, SimCreationPayload> mEntityProcess;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public CommanderQuery(EntityProcess<Sim, SimCreationPayload> entityProcess)
            {
                mEntityProcess = entityProcess;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private Collection<Entity<Sim>> Commanders()
            {
                // A new collection on each call, empty when no entity system is bound.
                var commanders = new Collection<Entity<Sim>>();
                if (mEntityProcess?.EntitySystem == null)
                {
                    return commanders;
                }
                foreach (Entity<Sim> commander in mEntityProcess.EntitySystem.Query().HasAll<AIInfrastructureComponent>())
                {
                    commanders.Add(commander);
                }
                return commanders;
            }

            /// <summary>
            /// Each commander's build queue.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void ForEach(System.Action<BuildQueueComponent> action)
            {
                var commanders = Commanders();
                for (int i = 0; i < commanders.Count; ++i)
                {
                    // Commanders without a build queue are skipped.
                    var buildQueueComponent = commanders[i].GetComponent<BuildQueueComponent>();
                    if (buildQueueComponent != null)
                    {
                        action(buildQueueComponent);
                    }
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void ForEach<TContext>(TContext context, System.Action<TContext, Entity<Sim>> action)
            {
                var commanders = Commanders();
                for (int i = 0; i < commanders.Count; ++i)
                {
                    action(context, commanders[i]);
                }
            }

            /// <summary>
            /// Each commander with its index, its infrastructure and its build queue.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void ForEach<TContext>(TContext infraStructureProcessor, System.Action<TContext, int, Entity<Sim>, AIInfrastructureComponent, BuildQueueComponent> action)
            {
                var commanders = Commanders();
                for (int i = 0; i < commanders.Count; ++i)
                {
                    // The index is the position in this snapshot. Components are fetched per
                    // commander and may be null.
                    action(infraStructureProcessor, i, commanders[i], commanders[i].GetComponent<AIInfrastructureComponent>(), commanders[i].GetComponent<BuildQueueComponent>());
                }
            }
        }

        private readonly struct EntityViews
        {
            private readonly EntityProcess<Sim, SimCreationPayload> mEntityProcess;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public EntityViews(EntityProcess<Sim, SimCreationPayload> entityProcess)
            {
                mEntityProcess = entityProcess;
            }

            public BuildingView Building => new BuildingView(mEntityProcess);

            public UnitView Unit => new UnitView(mEntityProcess);

            /// <summary>
            /// Same view as Building. Its component-action ForEach visits production entities,
            /// while the context overload visits building entities.
            /// </summary>
            public BuildingView Buildings => new BuildingView(mEntityProcess);
        }

        private readonly struct BuildingView
        {
            private readonly EntityProcess<Sim, SimCreationPayload> mEntityProcess;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public BuildingView(EntityProcess<Sim, SimCreationPayload> entityProcess)
            {
                mEntityProcess = entityProcess;
            }

            /// <summary>
            /// Each building: an entity with a production queue (its view made for the pass when it
            /// carries no building component).
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void ForEach(System.Action<BuildingComponent> action)
            {
                var buildings = Collect(mEntityProcess);
                for (int i = 0; i < buildings.Count; ++i)
                {
                    // An entity without a building component gets one built for the pass.
                    action(buildings[i].GetComponent<BuildingComponent>() ?? BuildingComponent.Of(buildings[i]));
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void ForEach<TContext>(TContext infrastructureProcess, System.Action<TContext, Entity<Sim>> action)
            {
                if (mEntityProcess?.EntitySystem == null)
                {
                    return;
                }
                var buildings = new Collection<Entity<Sim>>();
                foreach (Entity<Sim> building in mEntityProcess.EntitySystem.Query().HasAll<BuildingComponent>())
                {
                    buildings.Add(building);
                }
                for (int i = 0; i < buildings.Count; ++i)
                {
                    action(infrastructureProcess, buildings[i]);
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private static Collection<Entity<Sim>> Collect(EntityProcess<Sim, SimCreationPayload> entityProcess)
            {
                var buildings = new Collection<Entity<Sim>>();
                if (entityProcess?.EntitySystem == null)
                {
                    return buildings;
                }
                // Collects entities with a production component, not with a building component.
                foreach (Entity<Sim> building in entityProcess.EntitySystem.Query().HasAll<ProductionComponent>())
                {
                    buildings.Add(building);
                }
                return buildings;
            }
        }

        private readonly struct UnitView
        {
            private readonly EntityProcess<Sim, SimCreationPayload> mEntityProcess;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public UnitView(EntityProcess<Sim, SimCreationPayload> entityProcess)
            {
                mEntityProcess = entityProcess;
            }

            /// <summary>
            /// Each unit that carries a unit component.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void ForEach(System.Action<UnitComponent> action)
            {
                if (mEntityProcess?.EntitySystem == null)
                {
                    return;
                }
                // Components are gathered before any action runs, so actions that change entities
                // do not affect the query.
                var units = new Collection<UnitComponent>();
                foreach (Entity<Sim> unit in mEntityProcess.EntitySystem.Query().HasAll<UnitComponent>())
                {
                    units.Add(unit.GetComponent<UnitComponent>());
                }
                for (int i = 0; i < units.Count; ++i)
                {
                    action(units[i]);
                }
            }
        }

        private readonly struct AcceptedTypeQuery<TType>
        {
            private readonly System.Func<PlayerCommanderComponent, Collection<TType>> mTypes;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public AcceptedTypeQuery(System.Func<PlayerCommanderComponent, Collection<TType>> types)
            {
                mTypes = types;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void ForEach(PlayerCommanderComponent commanderComponent, System.Action<TType> action)
            {
                // A null commander component visits nothing.
                if (commanderComponent == null)
                {
                    return;
                }
                var types = mTypes(commanderComponent);
                for (int i = 0; i < types.Count; ++i)
                {
                    action(types[i]);
                }
            }
        }

        private readonly struct StructureQuery
        {
            private readonly EntityProcess<Sim, SimCreationPayload> mEntityProcess;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public StructureQuery(EntityProcess<Sim, SimCreationPayload> entityProcess)
            {
                mEntityProcess = entityProcess;
            }

            /// <summary>
            /// Buildings and Constructed both return this same query; ForEach always applies the
            /// constructed filter.
            /// </summary>
            public StructureQuery Buildings => this;

            public StructureQuery Constructed => this;

            /// <summary>
            /// Each constructed building (a building component whose building is constructed).
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void ForEach<TContext>(TContext context, System.Action<TContext, Entity<Sim>> action)
            {
                if (mEntityProcess?.EntitySystem == null)
                {
                    return;
                }
                var buildings = new Collection<Entity<Sim>>();
                foreach (Entity<Sim> building in mEntityProcess.EntitySystem.Query().HasAll<BuildingComponent>())
                {
                    if (building.GetComponent<BuildingComponent>().IsConstructed)
                    {
                        buildings.Add(building);
                    }
                }
                for (int i = 0; i < buildings.Count; ++i)
                {
                    action(context, buildings[i]);
                }
            }
        }

        #endregion

        #region Nested Types

        private class BuildActionComparer : IComparer<BuildAction>
        {
            /// <summary>
            /// Compares y to x, so sorting puts the highest priority first.
            /// </summary>
            public static BuildActionComparer kDefaultComparer = new();

            [MethodImpl(MethodImplOptions.NoInlining)]
            public int Compare(BuildAction x, BuildAction y)
                => y.BuildRule.Priority.CompareTo(x.BuildRule.Priority);
        }

        private class ProduceableScoreComparer : IComparer<ProduceableScore>
        {
            /// <summary>
            /// Compares y to x, so sorting puts the highest score first.
            /// </summary>
            public static ProduceableScoreComparer kDefaultComparer = new();

            [MethodImpl(MethodImplOptions.NoInlining)]
            public int Compare(ProduceableScore x, ProduceableScore y) 
                => y.Score.CompareTo(x.Score);
        }

        private sealed partial class PooledCollectionScratchpad<T> : IEnumerable<T>
            where T : class, IReleasable
        {
            /// <summary>
            /// Elements in use; removed or cleared ones go back to mPool.
            /// </summary>
            private Collection<T> mCollection;

            private StackPool<T> mPool;

            /// <summary>
            /// An empty scratchpad whose pool holds the capacity's elements.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public PooledCollectionScratchpad(int capacity)
            {
                mCollection = new Collection<T>(capacity);
                // The pool's factory creates new elements through Activator when the pool is
                // empty.
                mPool = new StackPool<T>(System.Activator.CreateInstance<T>, capacity);
                // Prefills capacity + 1 elements; for example, capacity 8 starts with 9 pooled.
                for (var i = 0; i < capacity + 1; ++i)
                {
                    mPool.Add(System.Activator.CreateInstance<T>());
                }
            }

            public int Capacity
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get => mCollection.Capacity;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void ForEach(System.Action<T> action)
            {
                for (var i = 0; i < mCollection.Count; ++i)
                {
                    action(mCollection[i]);
                }
            }

            /// <summary>
            /// Whether any element matches the predicate with the context.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public bool EnumerateAll<TContext>(in TContext context, InPredicate<TContext> predicate)
            {
                // True at the first match, and false for an empty collection.
                for (var i = 0; i < mCollection.Count; ++i)
                {
                    if (predicate(in context, mCollection[i]))
                    {
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Gives back to the pool the elements that match the predicate with the context.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void RemoveAll<TContext>(TContext context, System.Func<TContext, T, bool> predicate)
            {
                // Iterates backwards, so removing at i leaves the unvisited lower indices in
                // place. Each removed element is released and returned to the pool.
                for (var i = mCollection.Count - 1; i >= 0; --i)
                {
                    var element = mCollection[i];
                    if (predicate(context, element))
                    {
                        mCollection.RemoveAt(i);
                        element.Release();
                        mPool.Add(element);
                    }
                }
            }

            public delegate bool InPredicate<TContext>(in TContext context, T element);

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Shutdown()
            {
                // Must be cleared before shutdown, so that every element has gone back to the
                // pool.
                Debug.Assert(mCollection.IsEmpty);

                mPool.Shutdown();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public T Reserve()
            {
                Debug.Assert(mCollection.Count < mPool.Count);

                // Takes an element from the pool, or creates one when the pool is empty. The new
                // element is always the last one.
                mCollection.Add(mPool.Count == 0 ? mPool.Create() : mPool.TakeLast());

                return mCollection[mCollection.Count - 1];
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Clear()
            {
                // Each element is released and then returned before the list is cleared, so the
                // pool gets all of them back.
                foreach (var element in mCollection)
                {
                    element.Release();
                    mPool.Add(element);
                }

                mCollection.Clear();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Sort(IComparer<T> comparer)
                => mCollection.Sort(comparer);

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Shuffle(Random rand)
                => mCollection.Shuffle(rand);

            [MethodImpl(MethodImplOptions.NoInlining)]
            public IEnumerator<T> GetEnumerator()
                => mCollection.GetEnumerator();

            [MethodImpl(MethodImplOptions.NoInlining)]
            IEnumerator IEnumerable.GetEnumerator()
                => mCollection.GetEnumerator();

            public T this[int index]
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get => mCollection[index];

                [MethodImpl(MethodImplOptions.NoInlining)]
                set => mCollection[index] = value;
            }

            public int Count
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get => mCollection.Count;
            }
        }

        private class Produceable : IReleasable
        {
            /// <summary>
            /// Four resource slots, filled with int.MinValue on creation and release until a cost
            /// is copied in.
            /// </summary>
            public Collection<int> ResourcesCost;

            public AIArmySpecificationEntry Entry;

            public Tag Tag;

            public Ability ProduceAbility;

            public EntityBlueprint Blueprint;

            public int PopulationCost;

            /// <summary>
            /// Release leaves this as it is; ExtractProduceable sets it before use.
            /// </summary>
            public Real TargetProportion;

            private const int kExpectedNumberOfResources = 4;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public Produceable()
            {
                ResourcesCost = new Collection<int>(kExpectedNumberOfResources);
                for (var i = 0; i < kExpectedNumberOfResources; ++i)
                {
                    ResourcesCost.Add(int.MinValue);
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Release()
            {
                // Release expects exactly four slots, then refills them.
                ResourcesCost.ValidateCountIsEqualTo<int>(kExpectedNumberOfResources);
                ResourcesCost.Fill(int.MinValue);
                Entry = default;
                Tag = default;
                ProduceAbility = null;
                Blueprint = null;
                PopulationCost = 0;
            }
        }

        private class ProductionSlot : IReleasable
        {
            public Collection<Tag> AcceptedTags;

            /// <summary>
            /// The building type's blueprint, not a live entity.
            /// </summary>
            public EntityBlueprint Entity;

            public Produceable Produceable;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public ProductionSlot()
            {
                AcceptedTags = new Collection<Tag>();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Release()
            {
                AcceptedTags.Clear();
                Entity = default;
                Produceable = default;
            }
        }

        private class ProductionWorldState
        {
            private const int kExpectedResourcesCount = 4;

            /// <summary>
            /// Four resource slots. Slot 1 is left out of the resource score's gaps but counted in
            /// the totals.
            /// </summary>
            public readonly Collection<int> Resources;

            /// <summary>
            /// One slot, holding the default tag's tracked count.
            /// </summary>
            public readonly Collection<int> PopulationTag;

            public int Population;

            public int PopulationCap;

            public int CurrentTechTier;

            public int MaxTechTier;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public ProductionWorldState()
            {
                Resources = new Collection<int>(kExpectedResourcesCount);
                PopulationTag = new Collection<int>(1);
                for (var i = 0; i < kExpectedResourcesCount; ++i)
                {
                    Resources.Add(int.MinValue);
                }
                PopulationTag.Add(0);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Reset()
            {
                Resources.ValidateCountIsEqualTo<int>(kExpectedResourcesCount);
                // Refills the resources and zeroes population and cap. The tiers and PopulationTag
                // keep their values until InitializeWorldState sets them.
                Resources.Fill(int.MinValue);

                Population = 0;
                PopulationCap = 0;
            }
        }

        private struct BuildAction
        {
            public AIBuildRule BuildRule;

            /// <summary>
            /// Position given by the helper's callback or, for a replacement, the rule's position
            /// in the rule list.
            /// </summary>
            public int Index;
        }

        private struct ProduceableScore
        {
            public Real ProportionScore;

            public Real ProductionSlotScore;

            public Real ResourceScore;

            public Real VarietyScore;

            public Real PopulationScore;

            public Real TechTierScore;

            public Real Score;

            /// <summary>
            /// Position of the scored produceable in the scratchpad; it stays valid after the
            /// scores are sorted.
            /// </summary>
            public int Index;
        }

        #endregion
    }
}
