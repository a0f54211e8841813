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
