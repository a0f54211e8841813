using Carbon.Core.Entities;
using Carbon.Core.Events;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// Posted by the buffable initializer once an entity's buff bucket is initialized and its
    /// component assigned, so listeners can reach the bucket through the entity.
    /// </summary>
    public sealed class BuffBucketCreatedEvent<TEntity> : SynchronousEvent<BuffBucketCreatedEvent<TEntity>> where TEntity : EntityType
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static BuffBucketCreatedEvent<TEntity> Reserve(Entity<TEntity> entity, BuffBucket<TEntity> bucket)
        {
            var evt = NewEvent();
            evt.Entity = entity;
            evt.Bucket = bucket;
            return evt;
        }

        public Entity<TEntity> Entity { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public BuffBucket<TEntity> Bucket { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            Entity = default(Entity<TEntity>);
            Bucket = null;
        }
    }
}
