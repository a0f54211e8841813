using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Pooling;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    [PooledType]
    public abstract class PooledMovementStateBase<TMovementState> : MovementStateBase, IReleasable where TMovementState: PooledMovementStateBase<TMovementState>, new()
    {
        /// <summary>
        /// Static fields are per closed generic type, so each TMovementState gets its own pool.
        /// </summary>
        static StackPool<TMovementState> sStatePool;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InitializePooledState(PoolManager statePools)
        {
            // Each pool starts with 100 instances, grows by 100 when empty, and stops at 1000.
            var stats = new PoolConfig();
            stats.Factory = typeof(TMovementState);
            stats.DefaultCount = 100;
            stats.IncreaseByCount = 100;
            stats.MaximumCount = 1000;
            var poolConfigs = new[] { stats };

            sStatePool = statePools.GetStackPoolFor<TMovementState>(poolConfigs);
        }

        /// <summary>
        /// Expects InitializePooledState to have run. Afterwards Reserve and Release have no pool
        /// until it is initialized again.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ShutdownPooledState()
        {
            DebugFlow.Ensure(

            sStatePool != null);

            sStatePool = null;
        }

        /// <summary>
        /// Valid only between InitializePooledState and ShutdownPooledState.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TMovementState Reserve()
        {
            return sStatePool.Pop();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Release()
        {
            // The subclass resets its state before the push, so an instance never returns to the
            // pool with stale data.
            OnPoolObjectReleased
            
            ();
            
            DebugFlow.Ensure(

                sStatePool != null,
                DebugLevel.Mandatory
            );
            
            // The self-referencing constraint means this cast yields the instance only when the
            // runtime type is TMovementState.
            sStatePool.Push(this as TMovementState);
        }

        protected abstract void OnPoolObjectReleased();
    }
}
