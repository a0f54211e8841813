/*
 * Pooled entity component that carries an entity's BuffBucket together with a Parent, Children and
 * Depth for a buff hierarchy. Reserve takes a pooled component, refills its bucket from the given
 * attributes and resets the hierarchy fields; releasing it clears Parent and Children.
 * InitializePooledComponentID must register the component before Reserve is called.
 */
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core.Pooling;

namespace Carbon.Simulation
{
    public class BuffableComponent<TEntity> : PooledComponentBase<TEntity, BuffableComponent<TEntity>> where TEntity : EntityType
    {
        /// <summary>
        /// Reused with the component across pool lifetimes; Reserve re-initializes it instead of
        /// creating a new bucket.
        /// </summary>
        public readonly BuffBucket<TEntity> Bucket = new BuffBucket<TEntity>();
        public Entity<TEntity> Parent;
        public readonly Collection<Entity<TEntity>> Children = new Collection<Entity<TEntity>>();
        public int Depth;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InitializePooledComponentID(EntitySystem<TEntity> entitySystem, PoolManager componentPools)
        {
            PooledComponentBase<TEntity, BuffableComponent<TEntity>>.InitializePooledComponentID(entitySystem, componentPools);

            // Since we know that Buffables are created and destroyed every update, let's prime the pool a bit to optimize for those natural spawning spikes in AI update
            BuffableComponent<TEntity>.PoolRegistration.EnsureCapacity(6500);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ShutdownPooledComponentID()
        {
            // Shutdown is skipped when the ID was never registered.
            if (ComponentID.IsRegistered)
            {
                PooledComponentBase<TEntity, BuffableComponent<TEntity>>.ShutdownPooledComponentID();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static BuffableComponent<TEntity> Reserve(SELRENEXHashSet<ObjectBase> attributes)
        {
            BuffableComponent<TEntity> buffableComponent = PooledComponentBase<TEntity, BuffableComponent<TEntity>>.Reserve();

            // Bucket.Initialize first returns the bucket's previous buffers to the shared pool,
            // then builds one buffer per attribute.
            buffableComponent.Bucket.Initialize(attributes);

            buffableComponent.Parent = null;
            buffableComponent.Children.Clear();
            buffableComponent.Depth = 0;

            return buffableComponent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            Parent = null;
            Children.Clear();

            base.OnPoolObjectReleased();
        }
    }
}
