/*
 * Holds the tasks of one task type. Create builds the list with new, stores its attributes and
 * calls OnInitialize. AddTask and RemoveTask change Tasks, and Update forwards to the abstract
 * OnUpdate that each concrete list implements. TaskManagerProcessor puts these lists on a
 * commander's TaskManagerComponent, and UpdateTaskManager calls Update on each of them.
 */
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// A bag/pool data structure through which tasks of a specific type can be managed.
    /// </summary>
    public abstract class TaskList<TTaskList, TTask, TAttributes, TTaskType> : TaskList<TTaskType>
        where TTaskList : TaskList<TTaskList, TTask, TAttributes, TTaskType>, new()
        where TTask : TaskBase<TTask, TAttributes, TTaskType>, new()
        where TAttributes : TaskAttributes
        where TTaskType : TaskTypeBase
    {
        #region Constants
        private const int kDefaultTaskCount = 10;
        #endregion

        #region Instance
        public readonly Collection<TaskBase<TTaskType>> Tasks = new Collection<TaskBase<TTaskType>>(kDefaultTaskCount);

        private TaskAttributes mAttributes;
        #endregion

        #region ITaskComponent
        public TaskAttributes Attributes
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => mAttributes;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => mAttributes = value;
        }
        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TTaskList Create(TaskAttributes attributes)
        {
            // A list is built with new rather than taken from a pool, unlike tasks made by
            // TaskBase.Create.
            TTaskList taskBag = new TTaskList();
            taskBag.Initialize(attributes);
            return taskBag;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize(TaskAttributes attributes)
        {
            mAttributes = attributes;
            OnInitialize();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void OnInitialize() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddTask(TTask task)
        {
            Tasks.Add(task);
        }

        public abstract void OnUpdate(Entity<Sim> commander, ReporterService reporterService);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Update(Entity<Sim> commander, ReporterService reporterService)
        {
            OnUpdate(commander, reporterService);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void RemoveTask(TaskBase<TTaskType> task)
        {
            // Tasks is typed by the base task class, so RemoveTask accepts any task of this task
            // type, while AddTask accepts only TTask.
            Tasks.Remove(task);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void GetTasks(Collection<TaskBase<TTaskType>> taskCollection)
        {
            // Appends to the caller's collection without clearing it, so a caller gathering from
            // several lists ends up with all their tasks in one collection.
            taskCollection.AddRange(Tasks);
        }
    }
}
