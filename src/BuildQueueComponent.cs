using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// The AI commander's build queue: the infrastructure tasks of its board that wait for a
    /// producer or builder (brought up to date each frame by the infrastructure processor), and how
    /// many it keeps at once.
    /// </summary>
    public sealed class BuildQueueComponent
    {
        public readonly Collection<TaskBase> BuildQueue = new Collection<TaskBase>();

        public int BuildQueueCapacity = 1;

        private bool mIsUpToDate;

        /// <summary>
        /// The queue holds the tasks its board waits with, as they stand this frame.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Refresh(TaskBoardComponent taskBoardComponent)
        {
            BuildQueue.Clear();
            for (int i = 0; i < taskBoardComponent.Queues.Count; ++i)
            {
                Collection<TaskBase> tasks = taskBoardComponent.Queues[i].Tasks;
                for (int t = 0; t < tasks.Count; ++t)
                {
                    if ((tasks[t] is ArmyProductionTask || tasks[t] is ConstructionTask) && tasks[t].Pending)
                    {
                        BuildQueue.Add(tasks[t]);
                    }
                }
            }
            mIsUpToDate = true;
        }

        /// <summary>
        /// The queue was brought up to date this frame: every task it holds is in it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool AllBuildQueueItemsAddedThisOngoingFrame()
        {
            return mIsUpToDate;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool BuildQueueHasSpace(int capacity)
        {
            return BuildQueue.Count < capacity;
        }
    }
}
