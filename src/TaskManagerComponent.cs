/*
 * Pooled component holding a commander's task boards: one collection of infrastructure task lists
 * and one of tactical task lists, plus the task manager attributes. Reserve takes an instance from
 * the pool that PoolingHelper supplies and sets its attributes. When the pool releases the
 * instance, OnPoolObjectReleased empties both boards.
 */
using Carbon.Attributes;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Pooling;
using Carbon.Simulation.Data;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public class TaskManagerComponent : PooledComponentBase<Sim, TaskManagerComponent>
    {
        #region Constants
        private const int kDefaultTaskListCount = 10;
        #endregion

        #region Instance
        private TaskManagerAttributes mAttributes= default;

        #region Board Storage
        public readonly Collection<TaskList<InfrastructureTaskType>> InfrastructureTaskBoard = new Collection<TaskList<InfrastructureTaskType>>(kDefaultTaskListCount);

        public readonly Collection<TaskList<TacticalTaskType>> TacticalTaskBoard = new Collection<TaskList<TacticalTaskType>>(kDefaultTaskListCount);
        #endregion
        #endregion
        #region ITaskComponent
        /// <summary>
        /// The parameters of this instance.
        /// </summary>
        public TaskManagerAttributes Attributes
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => mAttributes;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => mAttributes = value;
        }
        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TaskManagerComponent Reserve(TaskManagerAttributes attributes)
        {
            TaskManagerComponent taskManager = PoolingHelper.RequestPool<TaskManagerComponent>().Reserve();
            taskManager.Initialize(attributes);
            return taskManager;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize(TaskManagerAttributes attributes)
        {
            // Only the attributes are set and the boards are left untouched. On a pooled instance
            // they are already empty because release cleared them.
            mAttributes = attributes;
        }

        #region PoolableBase
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            // Attributes are not reset here; the next Reserve overwrites them through Initialize.
            InfrastructureTaskBoard.Clear();
            TacticalTaskBoard.Clear();
        }
        #endregion
    }
}
