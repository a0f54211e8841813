/*
 * Pools buff modification requests per entity type. Each request names a target entity, up to five
 * buff attribute sets, an operation and a repeat count. The static StackPool is reference-counted:
 * the first InitializePool creates it and the matching last ShutdownPool releases it. Both Reserve
 * overloads take a pooled instance and copy values into it. Release and ReleaseAndClearRequests
 * give instances back to the pool.
 */
using System.Runtime.CompilerServices;

using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Pooling;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class ModifyBuffRequest<TEntity> where TEntity : EntityType
    {
        /// <summary>
        /// Because the class is generic, every entity type has its own static pool and its own user
        /// count.
        /// </summary>
        private static StackPool<ModifyBuffRequest<TEntity>> sModifyBuffRequestPool;
        private static int sPoolUsers;

        private const int kPoolWatermarkGrowth = 100;
        public const int kExpectedBuffsPerFramePerEntity = 5;

        /// <summary>
        /// Created once with capacity five and refilled by CopyFrom on each reservation, so a
        /// reused request never gets a new list.
        /// </summary>
        public readonly Collection<BuffAttributes> BuffsToApply;
        public Entity<TEntity> EntityToBuff;
        public ModificationOperation BuffModification;
        /// <summary>
        /// How many times the buff list is applied. For example, a Scalar of 3 with two buffs
        /// stages six adds in the add operations.
        /// </summary>
        public int Scalar;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ModifyBuffRequest()
        {
            BuffsToApply = new Collection<BuffAttributes>(kExpectedBuffsPerFramePerEntity);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InitializePool()
        {
            // The pool is the process's: peers of one game in one process share it, the first to
            // initialize makes it and the last to shut down ends it.
            if (sPoolUsers++ > 0)
            {
                return;
            }
            // Only the first caller reaches this line. With two initializers, the count goes 0 to
            // 1 here, then 1 to 2 and returns early.
            sModifyBuffRequestPool = new StackPool<ModifyBuffRequest<TEntity>>(0, kPoolWatermarkGrowth);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ShutdownPool()
        {
            // With two users, the first shutdown drops the count to 1 and returns. The second
            // drops it to 0 and releases the pool.
            if (--sPoolUsers > 0)
            {
                return;
            }
            sModifyBuffRequestPool.Release();
            // The field is reset after Release, so a later InitializePool starts with a new pool.
            sModifyBuffRequestPool = default;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ModifyBuffRequest<TEntity> Reserve(ModifyBuffRequest<TEntity> request)
        {
            // The source request is only read, never released, so the caller still owns it.
            ModifyBuffRequest<TEntity> toReturn = sModifyBuffRequestPool.Reserve();
            toReturn.EntityToBuff = request.EntityToBuff;
            // More than five buffs in one request fails fatally, before anything is copied into
            // the pooled instance.
            AssertFatal.True(request.BuffsToApply.Count <= kExpectedBuffsPerFramePerEntity,
                "More than the allowed maximum of {1} {2}s occurred on entity {0}", request.EntityToBuff,
                kExpectedBuffsPerFramePerEntity, typeof(TEntity).Name);
            toReturn.BuffsToApply.CopyFrom(request.BuffsToApply);
            toReturn.BuffModification = request.BuffModification;
            toReturn.Scalar = request.Scalar;
            return toReturn;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ModifyBuffRequest<TEntity> Reserve(Entity<TEntity> entityToBuff, Collection<BuffAttributes> buffsToApply,
                                                         ModificationOperation buffModification, int scalar)
        {
            ModifyBuffRequest<TEntity> toReturn = sModifyBuffRequestPool.Reserve();
            toReturn.EntityToBuff = entityToBuff;
            AssertFatal.True(buffsToApply.Count <= kExpectedBuffsPerFramePerEntity,
                "More than the allowed maximum of {1} {2}s occurred on entity {0}", entityToBuff,
                kExpectedBuffsPerFramePerEntity, typeof(TEntity).Name);
            toReturn.BuffsToApply.CopyFrom(buffsToApply);
            toReturn.BuffModification = buffModification;
            toReturn.Scalar = scalar;
            return toReturn;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Release(ModifyBuffRequest<TEntity> request)
        {
            sModifyBuffRequestPool.Release(request);
        }

        /// <summary>
        /// After each request goes back to the pool, the collection is cleared so it keeps no
        /// references to pooled instances that may be reused.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ReleaseAndClearRequests(Collection<ModifyBuffRequest<TEntity>> requestCollection)
        {
            int requestsCount = requestCollection.Count;
            for (int requestIndex = 0; requestIndex < requestsCount; ++requestIndex)
            {
                sModifyBuffRequestPool.Release(requestCollection[requestIndex]);
            }
            requestCollection.Clear();
        }
    }
}
