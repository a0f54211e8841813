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

    /// <summary>
    /// How many of a commander's tasks its player has selected.
    /// </summary>
    public sealed class UnitySelectionComponent
    {
        public int SelectedCount;
    }

    /// <summary>
    /// The tags of an entity, as the tasks' target tags are matched against them.
    /// </summary>
    public sealed class TagComponent<TEntity> where TEntity : EntityType
    {
        public TargetingHelper.EntityTag Tag;
    }

    /// <summary>
    /// What a task was invoked for: its kind.
    /// </summary>
    public sealed class TaskInvocationInfo<TTaskType> where TTaskType : TaskTypeBase
    {
        public readonly TTaskType TaskType;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TaskInvocationInfo(TTaskType taskType)
        {
            TaskType = taskType;
        }
    }

    /// <summary>
    /// An infrastructure task made on the spot: the list it is of and what it was invoked for; its
    /// casters and targets are the ones it holds.
    /// </summary>
    public sealed class InfrastructureInvocationTask : TaskBase<InfrastructureTaskType>
    {
        public readonly TaskList<InfrastructureTaskType> TaskList;
        public readonly TaskInvocationInfo<InfrastructureTaskType> InvocationInfo;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public InfrastructureInvocationTask(TaskList<InfrastructureTaskType> taskList, TaskInvocationInfo<InfrastructureTaskType> invocationInfo)
        {
            TaskList = taskList;
            InvocationInfo = invocationInfo;
        }

        public override Collection<Entity<Sim>> GetBestCasters(Entity<Sim> commanderEntity, ReporterService reporterService) => Casters;

        public override Collection<Target<Sim>> GetTargets() => Targets;
    }

    /// <summary>
    /// A list of infrastructure tasks: blocking or not, its capacity and its name.
    /// </summary>
    public sealed class InfrastructureTaskList : TaskList<InfrastructureTaskType>
    {
        public readonly bool IsBlocking;
        public readonly string Name;
        public readonly Collection<TaskBase<InfrastructureTaskType>> Tasks;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public InfrastructureTaskList(bool isBlocking, int capacity, string name)
        {
            IsBlocking = isBlocking;
            Name = name;
            Tasks = new Collection<TaskBase<InfrastructureTaskType>>(capacity);
        }

        public override void Update(Entity<Sim> entity, ReporterService reporterService)
        {
        }

        public override void GetTasks(Collection<TaskBase<InfrastructureTaskType>> taskCollection)
        {
            for (int i = 0; i < Tasks.Count; ++i)
            {
                taskCollection.Add(Tasks[i]);
            }
        }

        public override void RemoveTask(TaskBase<InfrastructureTaskType> task)
        {
            Tasks.Remove(task);
        }
    }

    /// <summary>
    /// The infrastructure manager found no valid task for the commander.
    /// </summary>
    public sealed class NonexistentChamberAssignmentCommandEvent : SynchronousEvent<NonexistentChamberAssignmentCommandEvent>
    {
        public Entity<Sim> Commander { get; private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static NonexistentChamberAssignmentCommandEvent GetEvent(Entity<Sim> commander)
        {
            return new NonexistentChamberAssignmentCommandEvent { Commander = commander };
        }
    }

    /// <summary>
    /// The commander performs its best task: at its targets, with as many casters.
    /// </summary>
    public sealed class PerformTaskTransientEvent : SynchronousEvent<PerformTaskTransientEvent>
    {
        public Collection<Target<Sim>> Targets { get; private set; }
        public Entity<Sim> Commander { get; private set; }
        public int CasterCount { get; private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static PerformTaskTransientEvent GetEvent(Collection<Target<Sim>> targets, Entity<Sim> commander, int casterCount)
        {
            return new PerformTaskTransientEvent { Targets = targets, Commander = commander, CasterCount = casterCount };
        }
    }

    /// <summary>
    /// A command of a task: the commander's caster uses the ability at the target.
    /// </summary>
    public sealed class CommandEvent : SynchronousEvent<CommandEvent>
    {
        public Entity<Sim> Commander { get; private set; }
        public Entity<Sim> Caster { get; private set; }
        public Target<Sim> Target { get; private set; }
        public AbilityHelper.AbilityID AbilityID { get; private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static CommandEvent GetEvent(Entity<Sim> commander, Entity<Sim> caster, Target<Sim> target, AbilityHelper.AbilityID abilityID)
        {
            return new CommandEvent { Commander = commander, Caster = caster, Target = target, AbilityID = abilityID };
        }
    }
}
