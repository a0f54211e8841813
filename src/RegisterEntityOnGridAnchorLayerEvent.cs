/*
 * Pooled synchronous event carrying one grid-anchored entity to be registered on the anchor layer;
 * it is generic over the entity type. GetEvent takes an instance from the pool and sets the
 * entity. Release clears the entity so the pool holds no reference.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Events;
using Carbon.Core.Entities;
using Carbon.Core.Pooling;

namespace Carbon.Simulation
{
    /// <summary>
    /// Event is triggered when an entity that is anchored to the grid is added to the world
    /// </summary>
    public sealed class RegisterEntityOnGridAnchorLayerEvent<TEntity> : SynchronousEvent<RegisterEntityOnGridAnchorLayerEvent<TEntity>>
        where TEntity : EntityType
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static RegisterEntityOnGridAnchorLayerEvent<TEntity> GetEvent(Entity<TEntity> anchorEntity)
        {
            var e = GetPooledObject();
            e.EntityToRegister = anchorEntity;

            return e;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            EntityToRegister = null;
        }

        public Entity<TEntity> EntityToRegister { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
    }
}
