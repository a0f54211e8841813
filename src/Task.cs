using System.Runtime.CompilerServices;
using System.Threading;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Pooling;

namespace Carbon.Simulation
{
    /// <summary>
    /// Base class for tasks.
    /// </summary>
    public abstract class Task<TTask> : TaskBase, IReleasable where TTask : Task<TTask>, new()
    {
        private const int kExpectedNumberOfTasks = 100;
        private const int kHighWaterMarkGrowth = 50;

        private static StackPool<TTask> sPool;
        private static int sReservedObjectCount;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TTask Reserve()
        {
#if !FP_STRICT
            // Profiling
            Interlocked.Increment(ref sReservedObjectCount);
#endif // FP_STRICT
            return sPool.Reserve();
        }

#region // Pool Interface //

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InitializePool()
        {
            sPool = new StackPool<TTask>(kExpectedNumberOfTasks, kHighWaterMarkGrowth);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ShutdownPool()
        {
            sPool.Release();
            sPool = default;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Release()
        {
            OnReleased();
            sPool.Recycle((TTask)this);
        }

#endregion // Pool Interface //
    }
}
