using System;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
    /// <summary>
    /// A commander's infrastructure manager: its task lists, in the order it takes them, and the
    /// task panel it shows. The best valid task is the first task (by priority, highest first) of
    /// the first list that has a valid one.
    /// </summary>
    public sealed class InfrastructureManagerComponent
    {
        public readonly Collection<TaskList<InfrastructureTaskType>> TaskLists = new Collection<TaskList<InfrastructureTaskType>>();

        public readonly TaskPanelBlueprint CurrentUITaskPanelBlueprint = new TaskPanelBlueprint();

        private readonly Collection<TaskBase<InfrastructureTaskType>> mTasks = new Collection<TaskBase<InfrastructureTaskType>>();

        /// <summary>
        /// The first list with a task that the check finds valid (its task given out as the best);
        /// none: null, and the best task left as it was.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public TaskList<InfrastructureTaskType> GetBestValidTaskListsInOrder(Func<TaskListSelection, bool> isValid, ref TaskBase<InfrastructureTaskType> bestTask)
        {
            for (int l = 0; l < TaskLists.Count; ++l)
            {
                mTasks.Clear();
                TaskLists[l].GetTasks(mTasks);
                TaskBase<InfrastructureTaskType> best = null;
                for (int t = 0; t < mTasks.Count; ++t)
                {
                    TaskBase<InfrastructureTaskType> task = mTasks[t];
                    if ((best == null || task.Priority > best.Priority) && isValid(new TaskListSelection(TaskLists[l], task)))
                    {
                        best = task;
                    }
                }
                if (best != null)
                {
                    bestTask = best;
                    mTasks.Clear();
                    return TaskLists[l];
                }
            }
            mTasks.Clear();
            return null;
        }

        /// <summary>
        /// A list and the task of it that is being checked.
        /// </summary>
        public readonly struct TaskListSelection
        {
            public readonly TaskList<InfrastructureTaskType> TaskList;
            public readonly TaskBase<InfrastructureTaskType> SelectedTask;

            public TaskListSelection(TaskList<InfrastructureTaskType> taskList, TaskBase<InfrastructureTaskType> selectedTask)
            {
                TaskList = taskList;
                SelectedTask = selectedTask;
            }
        }

        /// <summary>
        /// The task panel the commander's player sees: the ability it stands for.
        /// </summary>
        public sealed class TaskPanelBlueprint
        {
            public AbilityHelper.AbilityID AbilityID;
        }
    }
}
