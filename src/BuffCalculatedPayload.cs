/*
 * Pooled holder for an owner entity and a list of buff changes, with one pool per entity type.
 * Each Reserve overload takes an instance from the static pool, sets the owner and appends the
 * given buffs to the instance's own list, so the caller's collection is left separate. Release
 * clears that list and recycles the instance. InitializePool must run before any Reserve, and
 * ShutdownPool releases the pool and resets the field.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Collections;
using Carbon.Core.Events;
using Carbon.Core.Map;
using Carbon.Core.Pathfinding;
using Carbon.Core.Pooling;
using Carbon.Core.Services;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// A wrapper class that holds the output of <see cref="BuffCalculator"/> and rentable from the global pool
    /// to allow passing as event parameter to reduce GC.
    /// </summary>
    public sealed class BuffCalculatedPayload<TEntity> where TEntity : EntityType
    {
        const int kExpectedNumberOfBuffs = 15; // Upper limit on buffs a single entity can have

        /// <summary>
        /// A static field in a generic class is separate for each TEntity, so every entity type has
        /// its own pool and needs its own InitializePool call.
        /// </summary>
        static StackPool<BuffCalculatedPayload<TEntity>> sBuffCalculatedPayloadPool;

#region // Fields //

        /// <summary>
        /// Written only through the private BuffOwner setter, which is called from Reserve.
        /// </summary>
        Entity<TEntity> buffOwner;

        public readonly Collection<BuffModifiedAction> Buffs;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public BuffCalculatedPayload()
        {
            Buffs = new Collection<BuffModifiedAction>(kExpectedNumberOfBuffs);
        }

#endregion // Fields //
        
#region // Properties //

        /// <summary>
        /// An entity creating this aggregation
        /// </summary>
        public Entity<TEntity> BuffOwner
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => buffOwner;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set => buffOwner = value;
        }

#endregion // Properties //

#region // Lifecycle //

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InitializePool()
        {
            sBuffCalculatedPayloadPool = new StackPool<BuffCalculatedPayload<TEntity>>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ShutdownPool()
        {
            sBuffCalculatedPayloadPool.Release();
            sBuffCalculatedPayloadPool = default;
        }

#endregion // Lifecycle //

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static BuffCalculatedPayload<TEntity> Reserve(BuffCalculatedPayload<TEntity> payload)
        {
            // Copy overload: reserves a second payload with the same owner and its own copy of the
            // buff list. The source payload stays reserved.
            return Reserve(payload.BuffOwner, payload.Buffs);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static BuffCalculatedPayload<TEntity> Reserve(Entity<TEntity> buffOwner, Collection<BuffModifiedAction> buffs)
        {
            var payload = sBuffCalculatedPayloadPool.Reserve();
            payload.BuffOwner = buffOwner;

            // Appends to whatever the pooled list already holds. Release clears it, so a recycled
            // instance starts out empty.
            for (int i = 0; i < buffs.Count; ++i)
            {
                payload.Buffs.Add(buffs[i]);
            }

            return payload;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Release(BuffCalculatedPayload<TEntity> payload)
        {
            // Clearing before Recycle keeps the next Reserve from seeing stale buffs. The owner is
            // not reset here; Reserve overwrites it.
            payload.Buffs.Clear();
            sBuffCalculatedPayloadPool.Recycle(payload);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Release(Collection<BuffCalculatedPayload<TEntity>> buffCalculatedPayloads)
        {
            // Releases each payload from back to front, then clears the holding list so it keeps
            // no references to recycled instances.
            for (int i = buffCalculatedPayloads.Count; --i >= 0;)
            {
                Release(buffCalculatedPayloads.Data[i]);
            }
            buffCalculatedPayloads.Clear();
        }
    }
}
