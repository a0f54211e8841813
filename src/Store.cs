using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Pooling;

namespace Carbon.Simulation
{
    /// <summary>
    /// The inventory of a simulation entity.
    /// </summary>
    public class Store<TEntity> : PooledComponentBase<TEntity, Store<TEntity>>
        where TEntity : EntityType
    {
        public readonly InventoryManager<TEntity> InventoryManager;
        public readonly TransactionManager<TEntity> TransactionManager;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Store()
        {
            InventoryManager = new InventoryManager<TEntity>();
            TransactionManager = new TransactionManager<TEntity>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            InventoryManager.Inventories.Clear();
            TransactionManager.TransactionQueues.Clear();
        }

        #region Static Methods
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InitializePooledComponentID(EntitySystem<TEntity> entitySystem, PoolManager componentPools)
        {
            InventoryManager<TEntity>.InitializePool();
            TransactionManager<TEntity>.InitializePool();

            PooledComponentBase<TEntity, Store<TEntity>>.InitializePooledComponentID(entitySystem, componentPools);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ShutdownPooledComponentID()
        {
            // Shuts down in reverse order of initialization.
            TransactionManager<TEntity>.ShutdownPool();
            InventoryManager<TEntity>.ShutdownPool();
        }
        #endregion
    }
}
