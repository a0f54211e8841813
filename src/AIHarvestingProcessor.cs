/*
 * Drives the AI's worker economy each tick: ProcessHarvesting counts assigned and queued workers
 * against a target of two, asks EnsureHarvestProduction whether more may be built, orders a worker
 * from the first friendly building able to make one, and then sends idle workers to each
 * commander's resource nodes. Each commander keeps its nodes as pooled AIResourceNode entries,
 * which ResourceNodesUpdatedEventHandler rebuilds from the harvest reporter whenever nodes or
 * drop-offs change. TryProduceWorkers fills one shared scratchpad with candidate buildings and
 * FindIdleWorkers with idle workers, so each user clears or refills it before reading it. The node
 * pool is reference counted and must be initialized before any node is reserved.
 */
namespace Carbon.Simulation
{
    using AIGroupComponent = Carbon.Simulation.AIGroupComponent<Carbon.Simulation.Sim>;
    using AIGroupMemberComponent = Carbon.Simulation.AIGroupMemberComponent<Carbon.Simulation.Sim>;
    using Commander = Carbon.Simulation.Commander<Carbon.Simulation.Sim>;
    using Carbon.Core.Events;
    using System;
    using Carbon.Core;
    using Carbon.Core.Collections;
    using Carbon.Core.Entities;
    using Carbon.Core.Diagnostics;
    using Carbon.Core.Numerics.Q64;
    using Carbon.Core.Pooling;
    using Carbon.Core.Services;
    using Carbon.Simulation.Data;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;

    /// <summary>Dolphin Harvesting Processor.</summary>
    public sealed partial class AIHarvestingProcessor : SimProcessorBase, IUse<GameAttributes>, IUse<ReporterService>
    {
        /// <summary>
        /// Starting capacity of the shared entity scratchpad.
        /// </summary>
        private const int kExpectedEntityScratchpadSize = 10;
        private GameAttributes mGameAttributes;
        private AIHarvestingAttributes mHarvestingAttributes;
        private Tag mWorkerTag;
        private Tag mHQTag;
        private AIResourceNodeComparer mResourceComparer;
        private ReporterService mReporterService;
        /// <summary>
        /// TryProduceWorkers puts candidate buildings here and FindIdleWorkers puts idle workers
        /// here, so nothing is allocated each tick; the contents hold only until the next of these
        /// calls.
        /// </summary>
        private readonly Collection<Entity<Sim>> mEntityScratchpad;
        /// <summary>
        /// Holds ProcessHarvesting as a delegate, so DoProcess passes the same instance each tick.
        /// </summary>
        private readonly Action<Entity<Sim>, IConsistencyRecord> mProcessHarvestingDelegate;

        void IUse<GameAttributes>.Bind(GameAttributes service) => mGameAttributes = service;
        void IUse<GameAttributes>.Unbind(GameAttributes service) => mGameAttributes = null;
        void IUse<ReporterService>.Bind(ReporterService service) => mReporterService = service;
        void IUse<ReporterService>.Unbind(ReporterService service) => mReporterService = null;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AIHarvestingProcessor()
            : base(SimProfilerCategory.AI, nameof(AIHarvestingProcessor))
        {
            mEntityScratchpad = new Collection<Entity<Sim>>(kExpectedEntityScratchpadSize);
            // Converting the method group once avoids allocating a new delegate on every DoProcess
            // call.
            mProcessHarvestingDelegate = ProcessHarvesting;
        }

        /// <summary>
        /// Fills the entity scratchpad with the commander's idle workers: the units it owns that
        /// can use the AI's harvesting ability, harvest at no node yet, carry no cargo and have no
        /// order.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FindIdleWorkers(Entity<Sim> commander)
        {
            // Cleared first, so an early return leaves an empty list rather than the previous
            // commander's workers.
            mEntityScratchpad.Clear();
            // Null-conditionals turn missing AI data into null, which the guard below handles.
            AbilityAttributes harvesting = mHarvestingAttributes?.HarvestingAbility?.Target;
            AIHarvestingComponent harvestingComponent = commander.GetComponent<AICommanderExtraComponent>()?.AIHarvestingComponent;
            // Without harvesting data, a harvesting component or an owning entity process there is
            // nothing to search, and the scratchpad stays empty.
            if (harvesting == null || harvestingComponent == null || !(commander.SystemOwner is EntityProcess<Sim, SimCreationPayload> entityProcess))
            {
                return;
            }
            // Only units that have both commander ownership and an ability collection are
            // candidates.
            foreach (Entity<Sim> unit in entityProcess.EntitySystem.Query().HasAll<CommanderOwnership<Sim>>().HasAll<AbilityCollectionComponent>())
            {
                // Units of other commanders, and units that cannot invoke the harvesting ability,
                // are skipped.
                if (unit.GetComponent<CommanderOwnership<Sim>>().CommanderEntity != commander || !harvesting.CanInvoke(unit))
                {
                    continue;
                }
                // A worker listed on any of this commander's nodes is already busy; the loop stops
                // at the first match.
                bool assigned = false;
                for (int n = 0; n < harvestingComponent.ResourceNodes.Count && !assigned; ++n)
                {
                    assigned = harvestingComponent.ResourceNodes[n].AssignedWorkers.Contains(unit);
                }
                AbilityOrdersComponent orders = unit.GetComponent<AbilityOrdersComponent>();
                // A worker still carrying its cargo is on its trip.
                bool carrying = unit.GetComponent<HarvesterSimComponent>()?.CurrentCargoType != InventoryAttributes.None;
                // A unit with no AbilityOrdersComponent counts as having no orders; any active or
                // queued order excludes it. For example, a unit of this commander that is on no
                // node, carries no cargo and has empty order lists is added.
                if (!assigned && !carrying && (orders == null || (orders.ActiveOrderStack.Count == 0 && orders.OrderQueue.Count == 0)))
                {
                    mEntityScratchpad.Add(unit);
                }
            }
        }

        /// <summary>Initializes the instance.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // Subscribe to events.
            entityProcess.OnEvent<EntityLifetimeStageEvent<Sim>>(EntityLifetimeStageEventHandler);
            entityProcess.OnEvent<AICommanderCreatedEvent>(AICommanderCreatedEventHandler);
            entityProcess.OnEvent<ClosestDropOffUpdatedEvent>(ClosestDropOffUpdatedEventHandler);
            // ResourceNodesUpdatedEventHandler ignores the event's contents, so any sender of this
            // event causes a full rebuild of every commander's node list.
            entityProcess.OnEvent<ResourceNodesUpdatedEvent>(ResourceNodesUpdatedEventHandler);

            // The AI's harvesting data, and the pool of the commanders' resource nodes.
            mHarvestingAttributes = mGameAttributes?.AIAttributes?.Target?.HarvestingAttributes;
            // Reference counted: only the first simulation to initialize creates the pool, and the
            // matching Shutdown in OnShutdown lets the last one release it. No node may be
            // reserved before this runs.
            AIResourceNode.Initialize();

            // Don't forget base behavior.
            base.OnInitialize(entityProcess);
        }

        /// <summary>Shuts down the instance.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // Pairs with Initialize in OnInitialize; the pool is released only when its user count
            // falls to zero.
            AIResourceNode.Shutdown();
            base.OnShutdown(entityProcess);
        }

        /// <summary>Called when the engine should process an entity.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            // Track profiling metrics.
            using (new ProfilingTimer(mReporterService?.Reporter, this, entityProcess?.Game, ProfilingTimer.ConditionalScopes.Profile))
            {
                // The timer wraps the whole pass, so the profile covers every entity handled in
                // it.
                RunProcess<AIHarvestingComponent>(mProcessHarvestingDelegate, consistencyRecord);
            }
        }

        /// <summary>The callback that processes every entity for processing harvesting.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessHarvesting(Entity<Sim> entity, IConsistencyRecord consistencyRecord)
        {
            // Target worker count. Two assigned workers, or nodes plus queued worker tasks
            // totalling two, stop further production.
            const int kExpectedResourceNodeCount = 2;

            var team = entity.GetPrimaryComponent<Team<Sim>>();
            // Returns false only when production is both needed and affordable. The counts below
            // can set workersFilled to true but never back to false.
            var workersFilled = EnsureHarvestProduction(entity);

            // Check if any harvesters are already assigned before doing further production.
            var team1 = entity.GetPrimaryComponent<Team<Sim>>();
            var commanders = team1.GetComponent<AICommanderComponent>().Commanders;
            var builtWorkerCount = 0;
            // Sums the assigned workers over all commanders' nodes. For example, nodes holding 1
            // and 2 workers give 3, which reaches the target of 2.
            for (int i = 0; i < commanders.Count; i++)
            {
                var commander = commanders[i];
                var extraComponent = commander.GetComponent<AICommanderExtraComponent>();
                var harvestingComponent = extraComponent.AIHarvestingComponent;
                if (harvestingComponent != null)
                {
                    var workers = harvestingComponent.ResourceNodes;
                    for (int n = 0; n < workers.Count; n++)
                    {
                        var resourceNode = workers[n];
                        builtWorkerCount += resourceNode.AssignedWorkers.Count;
                    }
                }
            }

            if (builtWorkerCount >= kExpectedResourceNodeCount)
            {
                // Workers have already filled, we don't need to produce more.
                workersFilled = true;
            }
            else
            {
                // Count the assigned nodes and the queued worker tasks,
                // in case we have already started production for the next worker
                var builtLoneWorkers = 0;
                // A node counts as a planned worker even with nobody on it, so two empty nodes
                // already meet the target.
                for (var i = 0; i < commanders.Count; ++i)
                {
                    var commander = commanders[i];
                    var extraComponent = commander.GetComponent<AICommanderExtraComponent>();
                    var harvestingComponent = extraComponent.AIHarvestingComponent;
                    if (harvestingComponent != null)
                    {
                        builtLoneWorkers += harvestingComponent.ResourceNodes.Count;
                    }
                }
                // Tasks on the team board that use the first commander's worker ability count as
                // workers on the way. Only commanders[0] gets that ability when commanders are
                // created.
                var queuedWorkers = TaskBoardHelper.CountTaskOccurences(
                    team.GetComponent<TaskBoardComponent>(),
                    commanders[0].GetComponent<AICommanderExtraComponent>().AIHarvestingComponent.WorkerProductionAbility);

                // For example, one node plus one queued task gives 2, so nothing more is produced.
                // One node and no task gives 1, and production proceeds if EnsureHarvestProduction
                // allowed it.
                if ((builtLoneWorkers + queuedWorkers) >= kExpectedResourceNodeCount)
                {
                    workersFilled = true;
                }
            }

            // When production is allowed, each commander tries to queue its own worker.
            if (!workersFilled)
            {
                for (var i = 0; i < commanders.Count; ++i)
                {
                    var commander = commanders[i];
                    TryProduceWorkers(commander);
                }
            }
            // Assignment runs every tick whether or not production happened, so new and freed
            // workers get nodes as soon as they are idle.
            for (var i = 0; i < commanders.Count; ++i)
            {
                var commander = commanders[i];
                TryAssignWorkers(commander);
            }
        }

        /// <summary>
        /// Returns false, allowing production, only when all of these hold: the first commander has
        /// fewer than two nodes, no more workers are in production than harvesting tasks are
        /// queued, no harvesting task waits in the experimental army queue, and some commander with
        /// a harvesting component can pay its worker ability's prerequisite cost. Otherwise it
        /// returns true, after raising AITechProductionAbilityIncapableEvent when no commander can
        /// pay.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool EnsureHarvestProduction(Entity<Sim> entity)
        {
            const int kExpectedResourceNodeCount = 2;

            var commanders = entity.GetPrimaryComponent<Team<Sim>>().GetComponent<AICommanderComponent>().Commanders;
            // Only the first commander's components feed the production counts.
            var extraComponent = commanders[0].GetComponent<AICommanderExtraComponent>();
            var infrastructureComponent = extraComponent.AIInfrastructureComponent;
            var harvestingComponent = extraComponent.AIHarvestingComponent;

            // Counts workers already being built by the first commander's infrastructure, weighted
            // by queue quantity.
            var queuedWorkerCount = GetBlueprintInProductionCount(
                infrastructureComponent,
                harvestingComponent.WorkerProductionAbility.Blueprint);

            var queuedHarvesters = 0;
            // Harvesting tasks are counted only when the worker production ability is the
            // harvesting ability itself; otherwise queuedHarvesters stays 0. Each commander's team
            // board is counted in turn, so a board shared by N commanders adds each matching task
            // N times.
            if (harvestingComponent.WorkerProductionAbility == mHarvestingAttributes.HarvestingAbility.Target)
            {
                for (var i = 0; i < commanders.Count; ++i)
                {
                    var commander = commanders[i];
                    queuedHarvesters += TaskBoardHelper.CountTaskOccurences(
                        commander.GetPrimaryComponent<Team<Sim>>().GetComponent<TaskBoardComponent>(),
                        harvestingComponent.WorkerProductionAbility);
                }
            }

            // For example, 1 node, 0 workers in production and 0 queued harvesters give 1 < 2 and
            // 0 <= 0, so harvesters are needed. With 1 worker in production and 0 queued, 1 <= 0
            // fails and no more are needed.
            var needsHarvesters =
                harvestingComponent.ResourceNodes.Count < kExpectedResourceNodeCount &&
                queuedWorkerCount <= queuedHarvesters;
            if (needsHarvesters)
            {
                // Try priority build unit queue first
                var team1 = entity.GetPrimaryComponent<Team<Sim>>();
                // A harvesting task already in the experimental army queue stands in for the
                // worker, so production is skipped.
                var experimentalQueue = team1.GetComponent<TaskBoardComponent>().TaskQueues[((int)TaskQueueType.ExperimentalArmy)].Tasks;

                for (int i = 0; i < experimentalQueue.Count; i++)
                {
                    var task = experimentalQueue[i];
                    if (task.Ability == mHarvestingAttributes.HarvestingAbility.Target)
                    {
                        return true;
                    }
                }

                // check points, may already be using more than available harvesters
                for (var i = 0; i < commanders.Count; ++i)
                {
                    var commander = commanders[i];
                    if (commander.GetComponent<AICommanderExtraComponent>().AIHarvestingComponent == null)
                    {
                        continue;
                    }
                    var abilities =
                        commander.GetComponent<AICommanderExtraComponent>()
                            .AIHarvestingComponent
                            .WorkerProductionAbility;
                    // The first commander that can afford its worker ability's prerequisite cost
                    // allows production. The out value is discarded.
                    var adequatePoints = team1.HasAdequateComponentResource(
                        entity.Game.GetPrimaryComponent<EntityIDMap<Sim>>(),
                        abilities.PreReqCost,
                        out var _);

                    if (adequatePoints)
                    {
                        return false;
                    }
                }

                // Reached only when no commander can pay. The event carries the team's unit
                // production ability from its tactical component.
                entity.SendEvent(new AITechProductionAbilityIncapableEvent(
                    team1.GetPrimaryComponent<AITacticalComponent>().UnitProductionAbility));
            }

            // Either we have enough workers or we don't have the points to produce anymore regardless.
            return true;
        }

        /// <summary>
        /// Gathers every entity in the game's ID map that has Production and a Team friendly to the
        /// commander's team under the friendly matching rules, and whose production abilities
        /// include the commander's worker ability. It then orders one worker from the first such
        /// building in ID map order, and orders nothing when there is none.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TryProduceWorkers(Entity<Sim> commander)
        {
            // Commander died
            if (!commander.HasComponent<AIHarvestingComponent>())
            {
                return;
            }

            var harvestingComponent = commander.GetComponent<AIHarvestingComponent>();
            var teamEntity = commander.Parent;

            // Build a worker, unless the build structure doesn't exist.
            var harvestingBuildings = mEntityScratchpad;
            // Cleared because the scratchpad may still hold entities from its previous user.
            harvestingBuildings.Clear();

            var entityIDMap = teamEntity.Game.GetPrimaryComponent<EntityIDMap<Sim>>();
            var production = harvestingComponent.WorkerProductionAbility;
            for (var n = 0; n < entityIDMap.Values.Count; n++)
            {
                var entityID = entityIDMap[n];
                if (entityID.HasComponent<Production>() &&
                    entityID.HasComponent<Team<Sim>>() &&
                    mGameAttributes.Match(
                        entityID.GetComponent<Team<Sim>>().Attributes,
                        mGameAttributes.TeamMatchingRulesFriendly,
                        teamEntity.GetComponent<Team<Sim>>().Attributes))
                {
                    var productionComponent = entityID.GetComponent<Production>();
                    var productionAbilities = productionComponent.Abilities;
                    for (var k = 0; k < productionAbilities.Count; ++k)
                    {
                        if (productionAbilities[k].Target == production)
                        {
                            harvestingBuildings.Add(entityID);
                            // One matching ability is enough; breaking here keeps the same
                            // building from being added twice.
                            break;
                        }
                    }
                }
            }

            if (harvestingBuildings.Count > 0)
            {
                // Only the first building gets the order, so each call queues at most one worker
                // per commander.
                mGameAttributes.Simulation.OrderProductionAbility(
                    entity: harvestingBuildings[0],
                    ability: production,
                    reporter: mReporterService?.Reporter);
                // Emptied after the order so the building list is not read as idle workers.
                mEntityScratchpad.Clear();
            }
        }

        /// <summary>
        /// First drops node assignments for workers that have a build or building-complete
        /// activity. It then finds idle workers and sends each to a node: the nearest of one or two
        /// nodes or, with more nodes, the nearest after sorting them by harvesting priority. Each
        /// assignment is recorded on the node and in the first captain's requested group before the
        /// harvest order is issued, and group events keep the group state in step.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TryAssignWorkers(Entity<Sim> commander)
        {
            // Commander died
            if (!commander.HasComponent<AIHarvestingComponent>())
            {
                return;
            }

            var harvestingComponent = commander.GetComponent<AIHarvestingComponent>();
            var resourceNodes = harvestingComponent.ResourceNodes;

            var idleWorkers = mEntityScratchpad;
            // The first captain's requested group tracks harvesting workers. Workers join it when
            // assigned and leave it when they start building.
            var harvestingTasks =
                commander.GetPrimaryComponent<AICommanderComponent>().AICommanders[AICommanderComponent.CommanderType.Captain][0]
                    .GetPrimaryComponent<AIGroupComponent>().RequestedGroup;

            // Check if worker was assigned resource node and remove from assignment if is building.
            for (int n = 0; n < resourceNodes.Count; n++)
            {
                var node = resourceNodes[n];
                for (int a = 0; a < node.AssignedWorkers.Count; a++)
                {
                    var assignedWorker = node.AssignedWorkers[a];
                    // Workers without an ActivityComponent keep their assignment.
                    if (!assignedWorker.HasComponent<ActivityComponent>())
                    {
                        continue;
                    }

                    var activityComponent = assignedWorker.GetComponent<ActivityComponent>();
                    var isBuilding = activityComponent.HasActivityOfType<BuildActivity>();
                    var isBuilt = activityComponent.HasActivityOfType<BuildingCompleteActivity>();
                    if (isBuilding || isBuilt)
                    {
                        // Remove from harvesting tasks.
                        harvestingTasks.Remove(assignedWorker);
                        node.AssignedWorkers.Remove(assignedWorker);
                        // Removing shifts the later workers down one slot, so the index steps back
                        // to visit the worker now at this position.
                        a--;
                    }
                }
            }

            TacticalManagementDiagnosticsUtility.LogResourceNode(mReporterService?.Reporter, commander, resourceNodes.Count);
            // Refills mEntityScratchpad, which idleWorkers refers to. It runs after the release
            // loop, so workers dropped above no longer count as assigned.
            FindIdleWorkers(commander);
            for (int i = 0; i < idleWorkers.Count; i++)
            {
                var worker = idleWorkers[i];
                // With no nodes, the worker is left idle for this tick.
                if (harvestingComponent.ResourceNodes.Count > 0)
                {
                    // Assign a worker to the closest available resource.
                    var aiWorkerPosition = worker.GetComponent<PositionComponent>().Position;

                    // Sort resource nodes by priority and efficiency and distance.
                    var resourceComparer = new AIResourceNodeComparer(mGameAttributes);
                    var reporter = mReporterService?.Reporter;
                    // Filled only on the sorted path; the short path logs an empty dictionary.
                    var resourceDataDict = new Dictionary<string, object>();
                    AIResourceNode closestResourceNode = null;

                    // Nearest-node search, for example with nodes at distances 5 and 3. The first
                    // becomes the candidate (5 < 5 fails), then the second wins with 3 < 5. When
                    // distances are equal, the earlier node is kept.
                    if (resourceNodes.Count <= 2)
                    {
                        for (int n = 0; n < resourceNodes.Count; n++)
                        {
                            var node = resourceNodes[n];
                            var resourceNodePosition = node.ResourceNode.GetComponent<PositionComponent>().Position;

                            if (closestResourceNode == null)
                            {
                                closestResourceNode = node;
                            }

                            var resourceDistance = (resourceNodePosition - aiWorkerPosition).Length;
                            var lastDistance = (closestResourceNode.ResourceNode.GetComponent<PositionComponent>().Position -
                                               aiWorkerPosition)
                                .Length;

                            var isCloser = resourceDistance < lastDistance;
                            if (isCloser)
                            {
                                closestResourceNode = node;
                            }
                        }
                    }
                    else
                    {
                        // Sorting reorders the commander's stored list in place. The choice below
                        // is still made by distance, so priority order decides only ties (the
                        // earlier node wins) and the logged order.
                        resourceNodes.Sort(resourceComparer);

                        // Iterate through sorted list to find closest resource node.
                        for (var n = 0; n < resourceNodes.Count; ++n)
                        {
                            var node = resourceNodes[n];
                            var resourceNodePosition = node.ResourceNode.GetComponent<PositionComponent>().Position;

                            if (closestResourceNode == null)
                            {
                                closestResourceNode = node;
                            }

                            var resourceDistance = (resourceNodePosition - aiWorkerPosition).Length;
                            var lastDistance = (closestResourceNode.ResourceNode.GetComponent<PositionComponent>().Position -
                                               aiWorkerPosition)
                                .Length;

                            var isCloser = resourceDistance < lastDistance;
                            if (isCloser)
                            {
                                closestResourceNode = node;
                            }

                            // Each node examined adds a key built from the node count, its index,
                            // its identifier and resource name, and the best node so far. The
                            // values are all 0; only the keys carry data.
                            resourceDataDict[$"{resourceNodes.Count}_" +
                                                     $"{n}_" +
                                                     $"v1_" +
                                                     $"{node.ResourceNode.Identifier.Id}_" +
                                                     $"resource_" +
                                                     $"{node.Resource.Name}_" +
                                                     $"closestResourceNode_" +
                                                     $"{closestResourceNode.ResourceNode.Identifier.Id}_" +
                                                     $"{closestResourceNode.Resource.Name}"] = 0;
                        }
                    }

                    // Reached only when no node was examined; the worker is logged and skipped.
                    if (closestResourceNode == null)
                    {
                        TacticalManagementDiagnosticsUtility.LogResourceNodeExit(reporter, commander);
                        continue;
                    }

                    TacticalManagementDiagnosticsUtility.LogOrderHarvest(
                            reporter: mReporterService?.Reporter,
                            team: commander.GetPrimaryComponent<Team<Sim>>().GetComponent<Team<Sim>>(),
                            commanderEntity: commander,
                            selectedNode: closestResourceNode,
                            dictionary: resourceDataDict);
                    // Recording the worker on the node first makes FindIdleWorkers treat it as
                    // assigned on later ticks, even before its harvest order appears as an active
                    // order.
                    closestResourceNode.AssignedWorkers.Add(worker);

                    harvestingTasks.Add(worker);

                    // The ability is looked up in the game's ability table using the configured
                    // harvesting ability.
                    mGameAttributes.Simulation.OrderHarvestResource(
                            entity: worker,
                            resource: closestResourceNode.ResourceNode,
                            ability: mGameAttributes.Abilities[mHarvestingAttributes.HarvestingAbility.Target],
                            reporter: mReporterService?.Reporter);

                    if (worker.HasComponent<AIGroupMemberComponent>())
                    {
                        // Update group with their new harvesting task.
                        var teamEntity = commander.Parent;

                        // Sent to the team with the commander as tag. The tactical processor's
                        // handler uses the tag to find the team and refresh all its attack waves.
                        teamEntity.SendEvent(new AIModifyGroupMemberEvent<Sim>(
                                tag: commander,
                                entity: worker,
                                type: AIModifyGroupMemberEvent<Sim>.ModificationType.Add));
                    }

                    // Toggles defaults: a member whose defaults are set gets RemoveDefaults, and
                    // any other worker, including one without an AIGroupMemberComponent, gets
                    // AddDefaults.
                    var taskMessage =
                        worker.GetComponent<AIGroupMemberComponent>()?.DefaultValuesSet == true
                            ? AIModifyGroupMemberEvent<Sim>.ModificationType.RemoveDefaults
                            : AIModifyGroupMemberEvent<Sim>.ModificationType.AddDefaults;

                    commander.SendEvent(
                        new AIModifyGroupMemberEvent<Sim>(
                            worker,
                            taskMessage));
                }
            }
        }

        /// <summary>Get Ability of requested tag.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static AbilityAttributes GetBuildingProductionAbilityForTag(Entity<Sim> building, Tag tag)
        {
            var production = building.GetComponent<Production>();
            for (var i = 0; i < production.Abilities.Count; i++)
            {
                var ability = production.Abilities[i].Target;
                // Tags are matched by name rather than by object. The first production ability
                // carrying a tag of that name is returned, or null when none matches.
                foreach (var item in ability.Tags)
                {
                    if (item.Target.Name == tag.Name)
                    {
                        return ability;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Counts how many blueprints we have queued up for the requested entity, so that
        /// we can track how many entities we are waiting to join our group.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int GetBlueprintInProductionCount(AIInfrastructureComponent infrastructureComponent, EntityBlueprint workerBlueprint)
        {
            // Only each building's active blueprint counts, weighted by its queued quantity. For
            // example, two buildings making the worker with quantities 3 and 1 give 4, while a
            // building with the worker queued behind another blueprint adds 0.
            var count = 0;

            for (var i = 0; i < infrastructureComponent.InProduction.Count; ++i)
            {
                var productionEntity = infrastructureComponent.InProduction[i];
                var production = productionEntity.GetComponent<Production>();
                if (production.ActiveBlueprint == workerBlueprint)
                {
                    count += production.ActiveQueueQuantity;
                }
            }

            return count;
        }

        // event handlers

        /// <summary>Handles the event for when an entity has created.</summary>
        /// <param name="ev">Event data</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void EntityLifetimeStageEventHandler(EntityLifetimeStageEvent<Sim> ev)
        {
            // Check if the resource node has been destroyed.
            if (ev.Stage == LifetimeStage.Released)
            {
                // Only the release of a resource-node entity triggers a rebuild. The event goes to
                // the first captain of the game's commander entity.
                if (ev.Entity.HasComponent<AIResourceNodeComponent>())
                {
                    // Update resource status.
                    var commanderComponent = ev.Entity.Game.CommanderEntity.GetComponent<AICommanderComponent>();
                    var commander =
                        commanderComponent.AICommanders[AICommanderComponent.CommanderType.Captain][0];
                    commander.SendEvent(new ResourceNodesUpdatedEvent(ev.Entity));
                }
            }
        }

        /// <summary>Called on commander created to update the harvesting nodes.</summary>
        /// <param name="ev">Event parameters</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AICommanderCreatedEventHandler(AICommanderCreatedEvent ev)
        {
            // The update is sent before any ability is set, so every new commander gets its nodes,
            // not only the first one.
            ev.CommanderEntity.SendEvent(new ResourceNodesUpdatedEvent(ev.CommanderEntity.Game.CommanderEntity));
            var commanderComponent = ev.Team.GetComponent<AICommanderComponent>();
            // Only the team's first commander gets its worker production ability here; the
            // harvesting counts read commanders[0]'s ability.
            if (commanderComponent.Commanders[0] == ev.CommanderEntity)
            {
                var extraComponent = ev.CommanderEntity.GetComponent<AICommanderExtraComponent>();
                extraComponent.AIHarvestingComponent.WorkerProductionAbility =
                    ev.Team.GetComponent<AIBehaviorPlanComponent>().WorkerTemplateSelector.SelectedTemplate.Ability;
            }
        }

        /// <summary>Called when the closest drop off updates.</summary>
        /// <param name="ev">Event parameters.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ClosestDropOffUpdatedEventHandler(ClosestDropOffUpdatedEvent ev)
        {
            // A node's closest drop-off is the way its commander harvests it: the nodes of the
            // commanders of the previous drop-off and of the new one changed.
            ev.ResourceNode.SendEvent(new ResourceNodesUpdatedEvent(ev.ResourceNode));
            var commanderComponent = ev.Team.GetComponent<AICommanderComponent>();
            // A team the AI does not play re-plans no workers.
            if (commanderComponent == null || !ev.Team.HasComponent<AIBehaviorPlanComponent>())
            {
                return;
            }
            // Every commander with a harvesting component takes the ability of the plan's
            // currently selected worker template, so a changed selection is picked up here.
            for (int i = 0; i < commanderComponent.Commanders.Count; i++)
            {
                var commander = commanderComponent.Commanders[i];
                if (commander.GetComponent<AICommanderExtraComponent>().AIHarvestingComponent == null)
                {
                    continue;
                }
                commander.GetComponent<AICommanderExtraComponent>().AIHarvestingComponent
                    .WorkerProductionAbility =
                        ev.Team.GetComponent<AIBehaviorPlanComponent>().WorkerTemplateSelector.SelectedTemplate
                            .Ability;
            }
        }

        /// <summary>
        /// The resource nodes the AI commanders harvest changed: each AI commander's nodes become
        /// those the harvest reporter knows whose closest drop-off is one of its own (a node it
        /// keeps keeps its workers and its drop-off); a node that went, or whose closest drop-off
        /// is now another, is released.
        /// </summary>
        /// <param name="ev">Event parameters.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ResourceNodesUpdatedEventHandler(ResourceNodesUpdatedEvent ev)
        {
            // Without the harvest reporter or a bound entity system, the node lists are left
            // unchanged.
            HarvestReporter harvestReporter = null;
            mReporterService?.Get(out harvestReporter);
            if (harvestReporter == null || BoundEntityProcess?.EntitySystem == null)
            {
                return;
            }
            foreach (Entity<Sim> commander in BoundEntityProcess.EntitySystem.Query().HasAll<AIHarvestingComponent>())
            {
                Collection<AIResourceNode> resourceNodes = commander.GetComponent<AIHarvestingComponent>().ResourceNodes;
                // Walking backwards lets RemoveAt drop entries without skipping the next one. A
                // node goes back to the pool only after it has left the list.
                for (int n = resourceNodes.Count - 1; n >= 0; --n)
                {
                    AIResourceNode node = resourceNodes[n];
                    // A node is dropped when the reporter no longer lists it, or when its drop-off
                    // for this commander differs from the stored one, including when that drop-off
                    // has become Invalid.
                    if (!harvestReporter.AllResourceNodes.Contains(node.ResourceNode) || GetCommandersDropOff(node.ResourceNode, commander) != node.DropOffEntity)
                    {
                        resourceNodes.RemoveAt(n);
                        node.Release();
                    }
                }
                for (int r = 0; r < harvestReporter.AllResourceNodes.Count; ++r)
                {
                    Entity<Sim> resourceNode = harvestReporter.AllResourceNodes[r];
                    Entity<Sim> dropOff = GetCommandersDropOff(resourceNode, commander);
                    bool known = false;
                    // This check keeps each resource entity to at most one entry per commander.
                    for (int n = 0; n < resourceNodes.Count && !known; ++n)
                    {
                        known = resourceNodes[n].ResourceNode == resourceNode;
                    }
                    // A node whose drop-off belongs to another commander or is missing, or a node
                    // that is inactive, yields Invalid and is not added.
                    if (known || !dropOff.IsValid)
                    {
                        continue;
                    }
                    ResourceNodeComponent<Sim> resourceNodeComponent = resourceNode.GetComponent<ResourceNodeComponent<Sim>>();
                    // Reserved from the shared pool; removal above, or pooling of the harvesting
                    // component, returns it through Release.
                    AIResourceNode node = AIResourceNode.Reserve();
                    node.ResourceNode = resourceNode;
                    node.DropOffEntity = dropOff;
                    node.Resource = resourceNodeComponent.InventoryID;
                    node.OptimalHarvesterCount = resourceNodeComponent.Attributes.OptimalAmount;
                    resourceNodes.Add(node);
                }
            }
        }

        /// <summary>
        /// The node's closest drop-off when the commander owns it and the node has not run dry
        /// (else none).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Entity<Sim> GetCommandersDropOff(Entity<Sim> resourceNode, Entity<Sim> commander)
        {
            ResourceNodeComponent<Sim> resourceNodeComponent = resourceNode.IsValid ? resourceNode.GetComponent<ResourceNodeComponent<Sim>>() : null;
            // A node without a ResourceNodeComponent, or an inactive one, gives no drop-off.
            Entity<Sim> dropOff = resourceNodeComponent != null && !resourceNodeComponent.IsInactive ? resourceNodeComponent.ClosestDropOff : Entity<Sim>.Invalid;
            // For example, a node whose closest drop-off belongs to commander B returns Invalid
            // for commander A and the drop-off itself for B.
            if (!dropOff.IsValid || CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(dropOff) != commander)
            {
                return Entity<Sim>.Invalid;
            }
            return dropOff;
        }

        public sealed partial class AIResourceNodeComparer : IComparer<AIResourceNode>
        {
            private readonly GameAttributes mGameAttributes;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public AIResourceNodeComparer(GameAttributes gameAttributes)
            {
                mGameAttributes = gameAttributes;
            }

            /// <summary>Comparer for sorting AI resources.</summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public int Compare(AIResourceNode x, AIResourceNode y)
            {
                // Orders nodes by where their resource sits in the game's harvesting priority
                // list, lowest index first; distance plays no part. For example, with the list [A,
                // B], A is 0, B is 1 and any other resource is 2, so Compare(C, A) returns 1.
                var resourceIndex1 = GetResourceIndex(x.Resource);
                var resourceIndex2 = GetResourceIndex(y.Resource);

                // Nodes with equal priority compare as equal, leaving their relative order to the
                // sort.
                if (resourceIndex1 == resourceIndex2)
                {
                    return 0;
                }

                if (resourceIndex1 > resourceIndex2)
                {
                    return 1;
                }

                return -1;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private int GetResourceIndex(InventoryAttributes inventory)
            {
                var aiHarvestingPriorityAttributes = mGameAttributes.Dolphin.AIHarvestingPriorityAttributes;
                for (var i = 0; i < aiHarvestingPriorityAttributes.Count; ++i)
                {
                    if (inventory == aiHarvestingPriorityAttributes[i].Resource.Target)
                    {
                        return i;
                    }
                }
                // A resource missing from the list gets the index past the end, so every such
                // resource sorts after all listed ones.
                return aiHarvestingPriorityAttributes.Count;
            }
        }
    }
}
