/*
 * Keeps one static StackPool per concrete task type. InitializePool creates the pool with the
 * given capacity and unlimited overflow. Reserve takes from it, or builds a new TTask when it
 * returns null. Release runs the OnPoolObjectReleased hook before returning the task to the pool.
 * ShutdownPool shuts the pool down and drops it, so InitializePool has to run again before the
 * next Reserve.
 */
using Carbon.Core.Pooling;
using Carbon.Simulation.Data;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public abstract class TaskPool<TTask, TAttributes, TTaskType> : TaskBase<TTaskType>
        where TTask : TaskBase<TTask, TAttributes, TTaskType>, new()
        where TAttributes : TaskAttributes
        where TTaskType : TaskTypeBase
    {
        #region TypeStatic
        /// <summary>
        /// A static field in a generic class, so each TTask/TAttributes/TTaskType combination has
        /// its own pool.
        /// </summary>
        private static StackPool<TTask> sTaskPool;
        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InitializePool(int poolCapacity)
        {
            sTaskPool = new StackPool<TTask>(poolCapacity, PoolBehaviorBase<TTask>.kUnlimitedPoolOverflow);
            sTaskPool.Initialize();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ShutdownPool()
        {
            sTaskPool?.Shutdown(true);
            sTaskPool = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected static TTask Reserve()
        {
            TTask result = sTaskPool.Reserve();

            if (result == null)
                result = new TTask();

            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Release()
        {
            // The hook runs first, so a task is reset before any later Reserve can hand it out
            // again.
            OnPoolObjectReleased();
            sTaskPool.Release((TTask)this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void OnPoolObjectReleased() {}
    }
}
