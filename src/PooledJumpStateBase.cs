using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Pooling;
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// A jump state whose instances go back to a pool. Release lets the subclass clear its per-use
    /// fields before the instance is reused.
    /// </summary>
    public abstract class PooledJumpStateBase : JumpStateBase, IReleasable
    {
        // The entity the instance was reserved for, and the way back to the pool it came from.
        Entity<Sim> mJumpingEntity;
        Action mReturnToPool;

        protected abstract void OnRelease();

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IReleasable.Release()
        {
            OnRelease();
        }

        /// <summary>
        /// An instance of the state reserved from the payload's pools for the jumping entity (the
        /// pool is made on first use); the caller sets it up before it is entered.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TJumpState Get<TJumpState>(Entity<Sim> jumpingEntity, JumpStatePayload payload) where TJumpState : PooledJumpStateBase
        {
            PoolManager pools = payload.JumpStatePools;
            if (!pools.TryGetPool(out StackPool<TJumpState> pool))
            {
                pools.Register<TJumpState>();
                pools.TryGetPool(out pool);
            }

            TJumpState state = pool.Reserve();
            state.mJumpingEntity = jumpingEntity;
            state.mReturnToPool = () => pool.Release(state);
            return state;
        }

        /// <summary>
        /// The instance reserved for the entity is cleared and goes back to its pool; the states of
        /// other entities are left as they are.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void RemoveEntity(Entity<Sim> jumpingEntity, JumpStatePayload payload)
        {
            if (mReturnToPool == null || mJumpingEntity != jumpingEntity)
            {
                return;
            }

            Action returnToPool = mReturnToPool;
            mJumpingEntity = Entity<Sim>.None;
            mReturnToPool = null;
            ((IReleasable)this).Release();
            returnToPool();
        }
    }
}
