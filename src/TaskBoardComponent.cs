using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;

namespace Carbon.Simulation
{
    [EntityComponent(GenerateBackingClass = false)]
    public sealed class TaskBoardComponent : PooledComponentBase<Sim, TaskBoardComponent>
    {
        public readonly Collection<TaskQueue> Queues;

        /// <summary>
        /// The board's queues, the count of tasks in each (ending with a zero), and the commander
        /// the board belongs to.
        /// </summary>
        public Collection<TaskQueue> TaskQueues => Queues;

        public int[] TaskQueueCounts
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                var counts = new int[Queues.Count + 1];
                for (int i = 0; i < Queues.Count; ++i)
                {
                    counts[i] = Queues[i].Tasks.Count;
                }
                return counts;
            }
        }

        public Entity<Sim> Owner;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TaskBoardComponent()
        {
            Queues = new Collection<TaskQueue>();
        }

        /// <summary>
        /// A task the board is asked to take: its kind (made by <see cref="Create"/>), its ability and
        /// the time until which it holds the highest priority.
        /// </summary>
        public readonly record struct TaskRequest(System.Func<TaskBase> Create)
        {
            public Data.AbilityAttributes Ability { get; init; }

            public Carbon.Core.Numerics.Q64.Real HighestPriorityTime { get; init; }
        }

        /// <summary>
        /// The board takes the task into its default queue, unless a task of the same kind for the
        /// same ability waits there or runs already (or the request names no ability).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryAdd(TaskRequest request)
        {
            if (request.Ability == null || request.Create == null || Queues.Count <= GameConstants.TASK_BOARD_DEFAULT_QUEUE_INDEX)
            {
                return false;
            }
            TaskBase task = request.Create();
            System.Type kind = task.GetType();
            for (int i = 0; i < Queues.Count; ++i)
            {
                Collection<TaskBase> tasks = Queues[i].Tasks;
                for (int t = 0; t < tasks.Count; ++t)
                {
                    if (tasks[t].GetType() == kind && tasks[t].Ability == request.Ability && tasks[t].Status != TaskStatus.Completed)
                    {
                        task.Release();
                        return false;
                    }
                }
            }
            task.Ability = request.Ability;
            task.HighestPriorityTime = request.HighestPriorityTime;
            Queues[GameConstants.TASK_BOARD_DEFAULT_QUEUE_INDEX].Add(task);
            return true;
        }

        /// <summary>
        /// A task of the kind on the board passes the filter and the predicate.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool HasTask<TTask>(System.Func<TTask, bool> filter, System.Func<TTask, bool> predicate) where TTask : TaskBase
        {
            for (int i = 0; i < Queues.Count; ++i)
            {
                Collection<TaskBase> tasks = Queues[i].Tasks;
                for (int t = 0; t < tasks.Count; ++t)
                {
                    if (tasks[t] is TTask task && filter(task) && predicate(task))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The board's tasks, read only.
        /// </summary>
        public ReadOnlyTasks EmptyReadOnlyTaskBoardTasks => new ReadOnlyTasks(this);

        public readonly struct ReadOnlyTasks
        {
            private readonly TaskBoardComponent mBoard;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public ReadOnlyTasks(TaskBoardComponent board)
            {
                mBoard = board;
            }

            /// <summary>
            /// The board's tasks of the kind.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public TasksOfKind<TTask> EnumerateAll<TTask>() where TTask : TaskBase
            {
                return new TasksOfKind<TTask>(mBoard);
            }
        }

        public readonly struct TasksOfKind<TTask> where TTask : TaskBase
        {
            private readonly TaskBoardComponent mBoard;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public TasksOfKind(TaskBoardComponent board)
            {
                mBoard = board;
            }

            public delegate bool InPredicate<TContext>(in TContext context, TTask task);

            /// <summary>
            /// Every task of the kind matches the predicate with the context (true for none).
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public bool All<TContext>(in TContext context, InPredicate<TContext> predicate)
            {
                for (int i = 0; i < mBoard.Queues.Count; ++i)
                {
                    Collection<TaskBase> tasks = mBoard.Queues[i].Tasks;
                    for (int t = 0; t < tasks.Count; ++t)
                    {
                        if (tasks[t] is TTask task && !predicate(in context, task))
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
        }

        #region // Pool Interface //

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            for (int i = Queues.Count; --i >= 0;)
            {
                Queues.Data[i].Release();
            }
            Queues.Clear();
        }

        #endregion // Pool Interface //

        #region // Checksum //

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetChecksum()
        {
            unchecked
            {
                int hash = 17;
                // The count is hashed first, so boards with different queue counts hash
                // differently even when their queue checksums match. Queues are hashed from last
                // to first.
                hash = FNV1a.Hash(hash, Queues.Count);
                for (int i = Queues.Count; --i >= 0;)
                {
                    hash = FNV1a.Hash(hash, Queues.Data[i].GetChecksum());
                }
                return hash;
            }
        }

#endregion // Checksum //
    }
}
