namespace Carbon.Simulation
{
    using System.Runtime.CompilerServices;
    using Carbon.Core;
    using Carbon.Core.Collections;

    public class TaskQueue
    {
        /// <summary>The collection of tasks in this queue.</summary>
        public readonly Collection<TaskBase> Tasks;

        private bool mIsBlocking;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TaskQueue()
        {
            Tasks = new Collection<TaskBase>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetChecksum()
        {
            var checksum = 0;
            var taskCount = Tasks.Count;

            for (var i = 0; i < taskCount; i++)
            {
                // Order-sensitive. Tasks [a, b] give 31 * a + b, while [b, a] give 31 * b + a.
                checksum = unchecked((31 * checksum) + Tasks[i].GetChecksum());
            }

            return checksum;
        }

        /// <summary>
        /// Gives every task back to its pool and empties the queue, for the board's reuse.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Release()
        {
            for (int i = Tasks.Count; --i >= 0;)
            {
                Tasks[i].Release();
            }
            Tasks.Clear();
        }

        /// <summary>
        /// How the queue takes tasks, when it last gave one out, and which entities its tasks
        /// go to.
        /// </summary>
        public TaskQueueType QueueType;

        public Carbon.Core.Numerics.Q64.Real LastAssignmentTime;

        public Carbon.Core.Entities.EntityQuery<Sim> EntityQuery;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Carbon.Core.Entities.EntityQuery<Sim> GetEntityQuery()
        {
            return EntityQuery;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetTasks(Collection<TaskBase> tasks)
        {
            tasks.AddRange(Tasks);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Add(TaskBase task)
        {
            Tasks.Add(task);
        }

        /// <summary>
        /// The queue makes room for the number of tasks.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void NotifyReservedCountChange(int count)
        {
            Tasks.NotifyReservedCountChange(count);
        }

        public bool IsBlocking { [MethodImpl(MethodImplOptions.NoInlining)] get => mIsBlocking; [MethodImpl(MethodImplOptions.NoInlining)] set => mIsBlocking = value; }
    }
}
