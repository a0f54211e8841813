/*
 * Gives each targeting state type its own stack pool of reusable instances. InitializePooledState
 * creates the pool, Reserve takes from it, Release returns to it, and ShutdownPooledState drops
 * it, so Reserve and Release work only between initialization and shutdown.
 */
using Carbon.Attributes;
using Carbon.Core.Pooling;
using System;

namespace Carbon.Simulation
{
    [PooledType]
    public abstract class PooledTargetingStateBase<TTargetingState> : TargetingStateBase, IReleasable
        where TTargetingState : PooledTargetingStateBase<TTargetingState>, new()
    {
        /// <summary>
        /// A static field of a generic class is separate for each closed type, so every state type
        /// keeps its own pool.
        /// </summary>
        private static StackPool<TTargetingState> sStatePool;

        [Invasive]
        [Obsolete("This method should only be called internally.")]
        public static void InitializePooledState(PoolManager statePools)
        {
            new PoolInitializer<StackPool<TTargetingState>>(2, 4).In(ref sStatePool, statePools);
        }

        [Invasive]
        [Obsolete("This method should only be called internally.")]
        public static void ShutdownPooledState()
        {
            sStatePool = null;
        }

        [Invasive]
        [Obsolete("This method should only be called internally. Use Entities.State[TState].Reserve() instead.")]
        public static new TTargetingState Reserve()
        {
            return sStatePool.GetOrCreate();
        }

        [Invasive]
        [Obsolete("This method should only be called internally. Use Entities.State[TState].Release(TState) instead.")]
        public void Release()
        {
            // The subclass resets itself before the instance goes back on the stack, where the
            // next Reserve may hand it out again.
            OnPoolObjectReleased();
            sStatePool.Release((TTargetingState)this);
        }

        protected abstract void OnPoolObjectReleased();
    }
}
