/*
 * Gives each concrete movement state type its own static stack pool, bound through a PoolManager.
 * InitializePooledState must run before Reserve or Release, and ShutdownPooledState only drops the
 * reference. Release lets the subclass reset itself, then returns the instance to that pool.
 */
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
        /// This field is static per closed generic type, so every TMovementState has its own pool
        /// field.
        /// </summary>
        static StackPool<TMovementState> sStatePool;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InitializePooledState(PoolManager statePools)
        {
            // Each pool starts with 100 instances and grows by 100 when empty. A pool the manager
            // already holds for this state is reused.
            var stats = new StackPoolSettings<TMovementState>(100, 100, false);

            // If the manager already has a pool for this type, the field takes that pool and the
            // settings go unused.
            if (!statePools.TryGetPool(out sStatePool))
            {
                sStatePool = new StackPool<TMovementState>(stats);
                statePools.AddPool(sStatePool);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ShutdownPooledState()
        {
            Assert.That(

            sStatePool != null);

            sStatePool = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TMovementState Reserve()
        {
            return sStatePool.Reserve();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Release()
        {
            // The subclass resets its state before the instance is back in the pool and can be
            // reserved again.
            OnPoolObjectReleased
            
            ();
            
            Assert.That(

                sStatePool != null
            );
            
            sStatePool.Release(this as TMovementState);
        }

        protected abstract void OnPoolObjectReleased();
    }
}
