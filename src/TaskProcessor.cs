/*
 * Assigns tasks from each AI commander's task board to entities near that commander. When a
 * commander is created, its board gets a fixed set of queues, with a DoNothingTask in the default
 * queue. Ability execution events add ExecuteAbilityTask entries to that default queue. The
 * shutdown of the cached rally-here entity queues cancel-rally, garrison, defense and massive
 * attack tasks on the first commander that has a board. Each frame, ProcessTaskQueues walks a
 * commander's queues in index order up to a cut-off derived from health, adjusts the tasks'
 * queries and assigns at most one task per queue. The service bindings supply the game, AI and
 * team data that the frame work reads.
 */
using System;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Map;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Services;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// Processes all entities that have a <see cref="TaskBoardComponent"/>
    /// </summary>
    public class TaskProcessor : SimProcessorBase, IUse<ReporterService>, IUse<GameAttributes>, IUse<RTSGameMap>, IUse<TeamMap>
    {
        private readonly Real mDeltaTime;
        /// <summary>
        /// Reused for every queue so that no list is allocated per frame; it is cleared before each
        /// GetTasks fills it.
        /// </summary>
        private readonly Collection<TaskBase> mTaskScratchpad;
        /// <summary>
        /// Bound once in the constructor and handed to ForEach in every DoProcess.
        /// </summary>
        private readonly Action<Entity<Sim>, EntityProcess<Sim, SimCreationPayload>, IConsistencyRecord> mProcessTaskQueuesDelegate;

        private GameAttributes mGameAttributes;
        private DolphinAIAttributes mAIAttributes;
        private ReporterService mReporterService;
        /// <summary>
        /// Fetched again from the reporter service on each assignment. It may be null, so calls on
        /// it use ?.
        /// </summary>
        private EntityTrackerReporter mEntityTrackerReporter;
        private RTSGameMap mRTSGameMap;
        private TeamMap mTeamMap;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TaskProcessor()
            : base(SimProfilerCategory.AI, nameof(TaskProcessor))
        {
            mTaskScratchpad = new Collection<TaskBase>();
            mProcessTaskQueuesDelegate = ProcessTaskQueues;
        }

        /// <summary>
        /// The entity nearest the point among the candidates (none: the empty handle).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Entity<Sim> GetClosestEntity(Vector2 point, Collection<Entity<Sim>> candidates)
        {
            // With no candidates the loop never runs and None is returned. Because the comparison
            // is strict, a tie keeps the earlier candidate.
            Entity<Sim> closest = Entity<Sim>.None;
            Real nearest = Real.MaxValue;
            for (int i = 0; i < candidates.Count; ++i)
            {
                Entity<Sim> candidate = candidates[i];
                Vector2 position = candidate.GetWorldPosition().XZ;
                // Squared distance skips the square root and ranks candidates the same way.
                // Example: from (0, 0), candidates at (3, 4) and (5, 0) both score 25, so
                // whichever comes first is kept.
                Real distance = (position - point).SqrMagnitude;
                if (distance < nearest)
                {
                    nearest = distance;
                    closest = candidate;
                }
            }
            return closest;
        }

        /// <summary>
        /// A task the AI gives itself (a defence or a massive attack): it goes to the first AI
        /// commander with a task board whose default queue can take it (blocking: at the front).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool TryAssignTask(TaskBase task, bool blocking)
        {
            // Nothing is assigned for a null task, or before OnInitialize has stored the process.
            if (task == null || mCurrentProcess?.EntitySystem == null)
            {
                return false;
            }
            foreach (Entity<Sim> commander in mCurrentProcess.EntitySystem.Query().HasAll<TaskBoardComponent>())
            {
                TaskBoardComponent board = commander.GetComponent<TaskBoardComponent>();
                // Boards without a default queue are skipped. The first commander in query order
                // that has one takes the task.
                if (board.Queues.Count <= GameConstants.TASK_BOARD_DEFAULT_QUEUE_INDEX)
                {
                    continue;
                }
                TaskQueue queue = board.Queues[GameConstants.TASK_BOARD_DEFAULT_QUEUE_INDEX];
                // The blocking flag is set on the whole default queue, not only on this task.
                queue.IsBlocking = blocking;
                queue.Add(task);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Kept from OnInitialize because the event handlers and the four-task overload of
        /// TryAssignTask receive no process argument.
        /// </summary>
        private EntityProcess<Sim, SimCreationPayload> mCurrentProcess;

        #region // Processer Interface //

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            mCurrentProcess = entityProcess;
            // The pools of the tasks the board hands out.
            DoNothingTask.InitializePool();
            DefenseCancelRallyTask.InitializePool();
            DefenseTaskForceTask.InitializePool();
            GarrisonTask.InitializePool();
            ExecuteAbilityTask.InitializePool();
            var eventBroadcaster = entityProcess.GetEventBroadcaster();
            // The three subscriptions made here are removed again in OnShutdown.
            eventBroadcaster.Subscribe<AICommanderCreatedEvent>(AICommanderCreatedEventHandler);
            eventBroadcaster.Subscribe<EntityLifetimeStageEvent<Sim>>(EntityLifetimeStageEventHandler);
            eventBroadcaster.Subscribe<AIAbilityExecutionEvent>(AIAbilityExecutionEventHandler);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            var eventBroadcaster = entityProcess.GetEventBroadcaster();
            eventBroadcaster.Unsubscribe<AICommanderCreatedEvent>(AICommanderCreatedEventHandler);
            eventBroadcaster.Unsubscribe<EntityLifetimeStageEvent<Sim>>(EntityLifetimeStageEventHandler);
            eventBroadcaster.Unsubscribe<AIAbilityExecutionEvent>(AIAbilityExecutionEventHandler);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            // ForEach passes entities to ProcessTaskQueues, which returns early for any entity
            // that is deactivated or has no board.
            entityProcess.ForEach(mProcessTaskQueuesDelegate);
        }

        #endregion // Processer Interface //

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessTaskQueues(Entity<Sim> commander, EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            if (commander.HasComponent<DeactivatedComponent>() ||
                !commander.TryGetComponent<TaskBoardComponent>(out var taskBoardComponent))
            {
                return;
            }

            // The cut-off queue indexes scale the desired health fraction by the number of queues.
            // Example: a fraction of 0.5, 10 queues and a health range of 2 give highHealth = 5
            // and lowHealth = max((int)(0.5 * 8), 1) = 4.
            var desiredHealthPercent = mGameAttributes.AIHealthPercentDesired;
            var scratchpad = mTaskScratchpad;
            var numberOfQueues = taskBoardComponent.Queues.Count;
            // Truncated to int, healthRange is used both as a reduction of the queue count and as
            // the threshold for the health metric.
            var healthRange = (int)mGameAttributes.AIHealthRange;
            var highHealth = (int)(desiredHealthPercent * FixedPoint.Convert(numberOfQueues));
            // The value is at least 1, so queue 0 always counts as below lowHealth.
            var lowHealth = System.Math.Max((int)(desiredHealthPercent * FixedPoint.Convert(numberOfQueues - healthRange)), 1);
            // The commander is a first responder when its board's owner is on the AI's defense
            // team.
            var firstResponder = mAIAttributes.DefenseTeam == taskBoardComponent.Owner.GetTeam();

            // A first responder stops at highHealth only while players target the AI above the
            // allowed ratio; any other commander always stops at that same index. Example: with
            // highHealth 5, only queues 0 to 4 are walked.
            for (int i = 0; i < numberOfQueues; ++i)
            {
                // Stop assigning tasks if they'll exceed our desired health
                if (firstResponder && mAIAttributes.TargetedByPlayersPercent > mGameAttributes.HumanPlayerMaxTargetRatio &&
                    i == highHealth)
                {
                    break;
                }
                if (!firstResponder && i == (int)(desiredHealthPercent * FixedPoint.Convert(numberOfQueues)))
                {
                    break;
                }

                TaskQueue taskQueue = taskBoardComponent.Queues.Data[i];
                // A queue that was assigned to too recently is skipped. Example: with the last
                // assignment at 1000 ms and a minimum gap of 500 ms, the queue is processed again
                // once SimTimeStampMs reaches 1500.
                if (taskQueue.LastAssignmentTime + mGameAttributes.MinimumTimeBetweenTaskAssignment > mGameAttributes.SimTimeStampMs)
                {
                    continue;
                }

                scratchpad.Clear();
                // Copies the queue's tasks into the scratchpad for this pass.
                taskQueue.GetTasks(scratchpad);

                // Process task queue without entity query. Only exception is blocking tasks
                if (taskQueue.QueueType == TaskQueueType.Prepend || taskQueue.QueueType == TaskQueueType.Replace)
                {
                    // Prepend and Replace queues pass the queue's own query, and they never reach
                    // ProcessTasks.
                    ProcessBlockingTasks(commander, taskQueue.GetEntityQuery(), scratchpad);
                    continue;
                }

                // Check if specific entities kind of low health
                var entityQuery = taskQueue.GetEntityQuery();
                // The queue's health metric is truncated to int before it is compared with
                // healthRange.
                int healthMetric = (int)(entityQuery.QueryMetric(AttributeMetric.Health));

                // For non specific tasks
                if (!entityQuery.HasSpecificEntities)
                {
                    // Engage unengaged
                    if (i < lowHealth && healthMetric > healthRange)
                    {
                        // Early queues, those below lowHealth, whose metric is above the range
                        // have the Unengaged conditioner removed from every task's query.
                        for (int t = 0; t < scratchpad.Count; ++t)
                        {
                            scratchpad.Data[t].EntityQuery.RemoveConditioner(EntityQueryConditioners.Unengaged);
                        }
                    }
                    // Defend low health
                    else if (i >= highHealth || (firstResponder && healthMetric < healthRange))
                    {
                        // Only first responders reach this branch, because any other commander has
                        // already left the loop at highHealth. It adds the Unengaged conditioner
                        // to every task's query.
                        for (int t = 0; t < scratchpad.Count; ++t)
                        {
                            scratchpad.Data[t].EntityQuery.AddConditioner(EntityQueryConditioners.Unengaged);
                        }
                    }
                }

                // Update specific entities that kind of low health
                else if (i < lowHealth && healthMetric <= healthRange)
                {
                    // Queues with specific entities that are below lowHealth, and whose metric is
                    // at or under the range, refresh each task's query against this commander.
                    for (int t = 0; t < scratchpad.Count; ++t)
                    {
                        scratchpad.Data[t].EntityQuery.Refresh(commander, entityProcess);
                    }
                }

                // Candidate entities come from the queue's query.
                ProcessTasks(commander, entityQuery, scratchpad);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessTasks(Entity<Sim> commander, EntityQuery<Sim> entityQuery, Collection<TaskBase> tasks)
        {
            // Tasks are tried in scratchpad order, and the first successful assignment ends the
            // pass for this queue.
            for (int i = 0; i < tasks.Count; ++i)
            {
                var taskSucceeded = TryAssignTask(tasks.Data[i], commander, entityQuery);

                if (taskSucceeded)
                {
                    // End the evaluation since the task was successfully assigned.
                    break;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessBlockingTasks(Entity<Sim> commander, EntityQuery<Sim> entityQuery, Collection<TaskBase> tasks)
        {
            // At most one task is assigned. Every other task, whether it failed or came after the
            // success, is released.
            bool taskAssigned = false;

            for (int i = 0; i < tasks.Count; ++i)
            {
                var task = tasks.Data[i];
                if (taskAssigned)
                {
                    task.Release();
                    continue;
                }

                bool taskSucceeded;
                // With specific entities, the query overload picks the closest result itself.
                // Otherwise the closest result is chosen here and passed to the entity overload.
                if (entityQuery.HasSpecificEntities)
                {
                    taskSucceeded = TryAssignTask(task, commander, entityQuery);
                }
                else
                {
                    // The boolean from ResultCollection is not checked here. An empty result makes
                    // GetClosestEntity return None, which the entity overload tests with IsAlive.
                    entityQuery.ResultCollection(commander, out var results);
                    taskSucceeded = TryAssignTask(task, GetClosestEntity(commander.GetWorldPosition().XZ, results), commander);
                }

                if (taskSucceeded)
                {
                    // Only one task can be assigned
                    taskAssigned = true;
                }
                else
                {
                    // Task failed. Release the task so we don't leak it
                    task.Release();
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool TryAssignTask(TaskBase task, Entity<Sim> commander, EntityQuery<Sim> entityQuery)
        {
            // Can't do work if the entity query resulted in nothing to do the work on
            if (!entityQuery.ResultCollection(commander, out var results))
            {
                return false;
            }

            // The nearest result to the commander's ground position is the only candidate tried.
            var closestEntity = GetClosestEntity(commander.GetWorldPosition().XZ, results);

            // Both the range check and CanExecute must pass; otherwise the task stays unassigned
            // and false is returned.
            if (task.IsClosestTargetWithinAssignmentRange(closestEntity) &&
                task.CanExecute(closestEntity))
            {
                // The task becomes the entity's current task before Assign runs.
                closestEntity.GetComponent<TaskComponent>().CurrentTask = task;

                task.Assign(closestEntity, commander);

                // The queues are re-sorted by TaskQueue's own ordering after every assignment.
                commander.GetComponentUnchecked<TaskBoardComponent>().Queues.Sort();

                // Track assignment
                mReporterService.Get(out mEntityTrackerReporter);
                mEntityTrackerReporter?.TrackTaskAssigned(task, commander);

                // The world is notified with the task, the commander and the chosen entity.
                World.OnTaskAssigned(task, commander, closestEntity);

                return true;
            }

            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool TryAssignTask(TaskBase task, Entity<Sim> entity, Entity<Sim> commander)
        {
            // Same steps as the query overload, but for an entity that has already been chosen;
            // the IsAlive check covers None and dead entities.
            if (entity.IsAlive && task.IsClosestTargetWithinAssignmentRange(entity) &&
                task.CanExecute(entity))
            {
                entity.GetComponent<TaskComponent>().CurrentTask = task;

                task.Assign(entity, commander);

                commander.GetComponentUnchecked<TaskBoardComponent>().Queues.Sort();

                // Track assignment
                mReporterService.Get(out mEntityTrackerReporter);
                mEntityTrackerReporter?.TrackTaskAssigned(task, commander);

                World.OnTaskAssigned(task, commander, entity);

                return true;
            }

            return false;
        }

        #region // Event Handlers //

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AICommanderCreatedEventHandler(AICommanderCreatedEvent ev)
        {
            if (!ev.Commander.IsAlive || !ev.Commander.HasComponent<TaskBoardComponent>())
            {
                return;
            }

            var taskBoardComponent = ev.Commander.GetComponentUnchecked<TaskBoardComponent>();

            // Allocate queues at the beginning of the frame to avoid system hitches later on.
            taskBoardComponent.Queues.NotifyReservedCountChange(GameConstants.TASK_BOARD_QUEUE_CAPACITY);
            // Creates TASK_BOARD_QUEUE_CAPACITY queues, each with room reserved for
            // TASK_QUEUE_CAPACITY tasks.
            for (int i = 0; i < GameConstants.TASK_BOARD_QUEUE_CAPACITY; ++i)
            {
                var taskQueue = TaskQueueFactory.Reserve();
                taskQueue.NotifyReservedCountChange(GameConstants.TASK_QUEUE_CAPACITY);
                taskBoardComponent.Queues.Add(taskQueue);
            }

            // Default task is to do nothing
            taskBoardComponent.Queues.Data[GameConstants.TASK_BOARD_DEFAULT_QUEUE_INDEX].QueueType = TaskQueueType.Add;
            // These lines assume TASK_BOARD_DEFAULT_QUEUE_INDEX is below
            // TASK_BOARD_QUEUE_CAPACITY, so the default slot exists.
            taskBoardComponent.Queues.Data[GameConstants.TASK_BOARD_DEFAULT_QUEUE_INDEX].EntityQuery.AddConditioner(EntityQueryConditioners.Self);
            taskBoardComponent.Queues.Data[GameConstants.TASK_BOARD_DEFAULT_QUEUE_INDEX].Add(DoNothingTask.Reserve());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void EntityLifetimeStageEventHandler(EntityLifetimeStageEvent<Sim> ev)
        {
            // Acts only when an entity moves into Shutdown and its ID is valid in the rally-here
            // ability cache.
            if (ev.NewStage != EntityLifetimeStage.Shutdown ||
                !ev.Entity.IsValid ||
                !mAIAttributes.RallyHereAbilityCache.IsValid(ev.Entity.GetID()))
            {
                return;
            }

            // Rally the defense into the ground if the rally here marker is released
            var cancelTask = DefenseCancelRallyTask.Reserve();
            var defenseTaskForceTask = DefenseTaskForceTask.Reserve();
            cancelTask.SetRallyLocation(mAIAttributes.RallyHereLocation, FixedPoint.Zero);
            // If this returns null, the TryAssignTask call below returns false at once;
            // World.OnAIMassiveAttack is still called with that value.
            var massiveAttackTask = mAIAttributes.AttackEconomy.GetTaskIfEnoughInEconomy();
            // All four tasks are offered, non-blocking, to the first commander whose board has a
            // default queue.
            TryAssignTask(cancelTask, false);
            TryAssignTask(GarrisonTask.Reserve(), false);
            TryAssignTask(defenseTaskForceTask, false);
            TryAssignTask(massiveAttackTask, false);
            World.OnAIMassiveAttack(massiveAttackTask);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AIAbilityExecutionEventHandler(AIAbilityExecutionEvent ev)
        {
            if (!ev.Entity.IsAlive || !ev.Entity.HasComponent<TaskBoardComponent>())
            {
                return;
            }

            var taskBoardComponent = ev.Entity.GetComponentUnchecked<TaskBoardComponent>();

            TaskQueue taskQueue = taskBoardComponent.Queues.Data[GameConstants.TASK_BOARD_DEFAULT_QUEUE_INDEX];
            var entityQuery = taskQueue.GetEntityQuery();
            // Example: an ability range of 8 with a padding of 2 gives a query range of 10.
            entityQuery.Range = ev.Ability.Range + GameConstants.TASK_ABILITY_RANGE_PADDING;

            // Example: a team maximum of 4 in flight, an ability maximum of 3 and an event count
            // of 2 give 4 - 3 + 2 = 3 tasks. A result of zero or less adds none.
            var tasksDue = ev.Entity.GetTeamAttributes().MaxAIAbilitiesInFlight - ev.Ability.MaximumInFlight + ev.MaximumAbilityEventCount;
            while (tasksDue-- > 0)
            {
                var task = ExecuteAbilityTask.Reserve();
                task.Initialize(ev.Ability);
                // Each task's query is set from the default queue's query after its range has been
                // padded above.
                task.EntityQuery.CopyFrom(entityQuery);
                taskQueue.Add(task);
            }
        }

        #endregion // Event Handlers //

        #region // IUse //

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<ReporterService>.Bind(ReporterService service)
        {
            mReporterService = service;
            // The tracker reporter is fetched when the service binds, and again before each
            // assignment.
            mReporterService.Get(out mEntityTrackerReporter);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<ReporterService>.Unbind(ReporterService service)
        {
            mReporterService = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<GameAttributes>.Bind(GameAttributes service)
        {
            mGameAttributes = service;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<GameAttributes>.Unbind(GameAttributes service)
        {
            mGameAttributes = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<RTSGameMap>.Bind(RTSGameMap service)
        {
            mRTSGameMap = service;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<RTSGameMap>.Unbind(RTSGameMap service)
        {
            mRTSGameMap = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<TeamMap>.Bind(TeamMap service)
        {
            mTeamMap = service;
            // The AI attributes come from the team map when it binds; ProcessTaskQueues and the
            // lifetime handler read them.
            mAIAttributes = mTeamMap.GetAIAttributes();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<TeamMap>.Unbind(TeamMap service)
        {
            mTeamMap = null;
        }

        #endregion // IUse //
    }
}
