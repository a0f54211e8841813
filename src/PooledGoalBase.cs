/*
 * Pools goal objects of each concrete type in a static StackPool shared by all instances of that
 * type. InitializePool must run before Reserve, Release or ShutdownPool, because each of them
 * dereferences sGoalPool. Reserve hands out a goal with its exit callback set. Release and
 * Shutdown both clear the callback through OnPoolObjectReleased and then return the goal to the
 * pool.
 */
using Carbon.Core.Entities;
using Carbon.Core.Pooling;
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public abstract class PooledGoalBase<TGoal> : GoalBase, IReleasable
        where TGoal : PooledGoalBase<TGoal>, new()
    {
        private static StackPool<TGoal> sGoalPool;
        public const int kDefaultPoolSize = 500;
        public const int kDefaultPoolGrowthAmount = 125;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InitializePool(int poolCapacity = kDefaultPoolSize, int poolGrowthAmount = kDefaultPoolGrowthAmount)
        {
            // The growth amount is given to the constructor and the initial capacity is set
            // afterwards. The defaults are 500 with steps of 125.
            sGoalPool = new StackPool<TGoal>(poolGrowthAmount);
            sGoalPool.SetCapacity(poolCapacity);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ShutdownPool()
        {
            sGoalPool.Clear();
            sGoalPool = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected static TGoal Reserve(Action<Entity<Sim>, GoalResult> onExitingCallback)
        {
            var goal = sGoalPool.Reserve();
            goal.OnExitingCallback = onExitingCallback;
            return goal;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Shutdown()
        {
            // Shutting a goal down returns it to the pool rather than leaving it for reuse by the
            // caller.
            Release();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Release()
        {
            // Subclasses reset their own state by overriding OnPoolObjectReleased. The reset runs
            // before the goal is back in the pool, so Reserve never returns a goal with an old
            // callback.
            OnPoolObjectReleased();
            sGoalPool.Release((TGoal)this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void OnPoolObjectReleased()
        {
            OnExitingCallback = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected PooledGoalBase()
        {
        }
    }
}
