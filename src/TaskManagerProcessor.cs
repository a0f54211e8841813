/*
 * Gives AI commanders a task manager and runs its task lists. When an AICommanderCreatedEvent
 * arrives, the handler takes the first task manager data of the game's AI attributes and adds the
 * task manager, task board, AI commander (if absent) and task components. It then puts a
 * single-attack list and a single-spawn-minion list on the infrastructure board. Each pass,
 * DoProcess looks for a registered entity that has a task manager, and UpdateTaskManager updates
 * its infrastructure lists, then its tactical lists, then hashes the game attributes. The IUse
 * Bind methods set the services and Unbind clears them.
 */
using Carbon.Core.Numerics;
using Carbon.Core.Numerics.Q64;
using System;
using Carbon.Core.Entities;
using Carbon.Core.Services;
using Carbon.Simulation.Data;
using System.Runtime.CompilerServices;
using Carbon.Core.Events;
using Random = Carbon.Core.Numerics.Q64.Random;

namespace Carbon.Simulation
{
    public sealed class TaskManagerProcessor : SimProcessorBase,
        IUse<GameAttributes>, IUse<ReporterService>
    {
        #region Instance

        private readonly Action<Entity<Sim>, IConsistencyRecord> mTaskManagerUpdateDelegate;

        private GameAttributes mGameAttributes;

        private ReporterService mReporterService;

        private Random mRandomRNG;
        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TaskManagerProcessor()
            : base(SimProfilerCategory.AI, nameof(TaskManagerProcessor))
        {
            mTaskManagerUpdateDelegate = UpdateTaskManager;
        }

        #region ProcessorBase
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim,SimCreationPayload> entityProcess)
        {
            entityProcess.AddCallback<AICommanderCreatedEvent>(AICommanderCreatedEventHandler);
            mRandomRNG = new Random(30);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim,SimCreationPayload> entityProcess)
        {
            entityProcess.RemoveCallback<AICommanderCreatedEvent>(AICommanderCreatedEventHandler);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim,SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            SimRegistry.Use(entityProcess);
            for (int i = 0; i < SimRegistry.Objects.Count; i++)
            {
                Entity<Sim> entity = SimRegistry.Objects[i];

                if (entity.HasComponent<TaskManagerComponent>())
                {
                    UpdateTaskManager(entity, consistencyRecord);
                    return;
                }
            }
        }
        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateTaskManager(Entity<Sim> commander, IConsistencyRecord consistencyRecord)
        {
            // Read without a null check: DoProcess only calls this after
            // HasComponent<TaskManagerComponent> has returned true.
            var taskMgr = commander.Components.TaskManager;

            // Infra
            for (int i = 0; i < taskMgr.InfrastructureTaskBoard.Count; i++)
            {
                // Infrastructure lists update before tactical ones, and each board runs in
                // insertion order. For a commander set up by the handler, the single-attack list
                // runs before the single-spawn-minion list.
                taskMgr.InfrastructureTaskBoard[i].Update(commander, mReporterService);
            }
            // Tactical
            for (int i = 0; i < taskMgr.TacticalTaskBoard.Count; i++)
            {
                taskMgr.TacticalTaskBoard[i].Update(commander, mReporterService);
            }

            // Hashed after the list updates, once per commander updated. The record receives the
            // game attributes, not the task state.
            mGameAttributes.Hash(consistencyRecord);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AICommanderCreatedEventHandler(AICommanderCreatedEvent ev)
        {
            // The AI commander gets the task manager of its AI's first task manager data.
            if (!ev.Entity.HasComponent<TaskManagerComponent>())
            {
                TaskManagerAttributes attributes = null;
                // Each ?. step yields null if game attributes are unbound or the AI data or its
                // collection is missing. The length check and the null return below then leave the
                // commander without any task manager.
                Carbon.Attributes.Reference<TaskManagerAttributes>[] collection = mGameAttributes?.AIAttributes?.Value?.TaskManagerAttributesCollection;
                if (collection != null && collection.Length > 0)
                {
                    // Only the first entry is used: with entries [A, B] the commander gets A and B
                    // is ignored.
                    attributes = collection[0]?.Value;
                }
                if (attributes == null)
                {
                    return;
                }
                ev.Entity.AddComponent(new TaskManagerComponent { Attributes = attributes });
                ev.Entity.AddComponent(new TaskBoardComponent { Owner = ev.Entity });
                // The AI commander component is added only when absent, while the other three
                // components are added without a check.
                if (!ev.Entity.HasComponent<AICommanderComponent>())
                {
                    ev.Entity.AddComponent(new AICommanderComponent());
                }
                ev.Entity.AddComponent(new TaskComponent());
            }
            CreateAndInitializeTaskLists(ev.Entity.Components.TaskManager);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CreateAndInitializeTaskLists(TaskManagerComponent taskManager)
        {
            // Both lists go on the infrastructure board and the tactical board stays empty. Each
            // list gets its own task attributes from the task manager attributes.
            taskManager.InfrastructureTaskBoard.Add(SingleAttackAssignmentProcessor.TaskList.Create(taskManager.Attributes.SingleAttackTaskAttributes));
            taskManager.InfrastructureTaskBoard.Add(SingleSpawnMinionAssignmentProcessor.TaskList.Create(taskManager.Attributes.SingleSpawnMinionTaskAttributes));
        }

        #region Service Dependencies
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
        void IUse<ReporterService>.Bind(ReporterService service)
        {
            mReporterService = service;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<ReporterService>.Unbind(ReporterService service)
        {
            mReporterService = null;
        }
        #endregion
    }
}
