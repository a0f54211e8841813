using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// Pooled per-node state: the harvesters assigned to the node and those waiting for a slot.
    /// </summary>
    public sealed class ResourceNodeComponent<TEntity> : PooledComponentBase<TEntity, ResourceNodeComponent<TEntity>>
        where TEntity : EntityType
    {
        public Entity<TEntity> ClosestDropOff;
        private ResourceNodeAttributes mAttributes;
        /// <summary>
        /// Both lists start with room for 4 and are emptied on release, so a reused component never
        /// carries another node's harvesters.
        /// </summary>
        public readonly Collection<Entity<TEntity>> AssignedHarvesters =
            new Collection<Entity<TEntity>>(4);

        public readonly Collection<Entity<TEntity>> QueuedHarvesters =
            new Collection<Entity<TEntity>>(4);

        public ResourceNodeAttributes Attributes
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return mAttributes;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                mAttributes = value;
            }
        }

        public InventoryAttributes InventoryID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return mAttributes.InventoryID;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ResourceNodeComponent<TEntity> Reserve(
            ResourceNodeAttributes attributes)
        {
            ResourceNodeComponent<TEntity> component = PooledComponentBase<TEntity, ResourceNodeComponent<TEntity>>.Reserve();
            component.Attributes = attributes;
            return component;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            AssignedHarvesters.Clear();
            QueuedHarvesters.Clear();
            // Lists are emptied before the base release returns the object to the pool.
            base.OnPoolObjectReleased();
        }
    }
}
