/*
 * Gives each component type one static stack pool, shared by all its instances, and ties the
 * component's ID setup to that pool. InitializePooledComponentID must run before Reserve or
 * Release, because both go through the static pool field. ShutdownPooledComponentID clears the ID
 * and the field. Release runs the OnPoolObjectReleased hook first, so subclasses reset their
 * fields before the instance goes back to the pool.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Pooling;


namespace Carbon.Simulation
{
    [PooledType]
    public abstract class PooledComponentBase<TEntity, TComponent> : ComponentBase<TEntity, TComponent>, IReleasable where TEntity : EntityType where TComponent : PooledComponentBase<TEntity, TComponent>, new()
    {
        private static StackPool<TComponent> sComponentPool;


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void InitializePooledComponentID(EntitySystem<TEntity> entitySystem, PoolManager componentPools)
        {
            ComponentBase<TEntity, TComponent>.InitializeComponentID(entitySystem);
            
            // A pool that is already registered is reused. Otherwise the type is registered and
            // then fetched, so calling this again with the same PoolManager registers nothing
            // twice.
            if (componentPools.TryGetPool(out sComponentPool))
                    return;
            
            componentPools.Register<TComponent>();
            componentPools.TryGetPool(out sComponentPool);
        }
        
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ShutdownPooledComponentID()
        {
            ComponentBase<TEntity, TComponent>.ShutdownComponentID();
            
            sComponentPool = default;
        }


        /// <summary>
        /// The pool of this component type, for subclasses that prime it.
        /// </summary>
        protected static StackPool<TComponent> PoolRegistration => sComponentPool;


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static TComponent Reserve()
        {
            return sComponentPool.Reserve();
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Release()
        {
            OnPoolObjectReleased();
            
            sComponentPool.Release(this as TComponent);
        }
        
        
        protected virtual void OnPoolObjectReleased()
        {
        }
    }
}
