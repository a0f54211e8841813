using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon;
using Carbon.Attributes;
using Carbon.Core.Entities;
using Carbon.Core.Pooling;
using Carbon.Simulation.Data;
using GuidConstants = Carbon.Constants.Guids;

namespace Carbon.Simulation
{
    //--------------------------------------------------------------------------
    //-- EntityRegistryCollection                                             --
    //--------------------------------------------------------------------------
    /// <summary>
    /// Used to store entity registries that entities can store references to.
    /// This is useful to lookup entities based off custom registries.
    /// </summary>
    public sealed class EntityRegistryCollection<TEntity> : PooledComponentBase<TEntity, EntityRegistryCollection<TEntity>>
        where TEntity : EntityType
    {
        private EntityRegistryCollectionAttributes mAttributes;
        public EntityRegistryCollectionAttributes Attributes
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mAttributes; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { mAttributes = value; }
        }
        public readonly Dictionary<EntityRegistryKeyAttributes, EntityRegistry<TEntity>> Registries;

        //--------------------------------------------------------------------------
        //-- Private Members                                                      --
        //--------------------------------------------------------------------------
        private const int kExpectedEntryRegistries = 5;

        /// <summary>
        /// Static per TEntity, and shared by all collections of that entity type; it exists only
        /// between InitializePooledComponentID and ShutdownPooledComponentID.
        /// </summary>
        private static StackPool<EntityRegistry<TEntity>> sEntityRegistryPool;

        //--------------------------------------------------------------------------
        //-- PooledComponentBase Methods                                          --
        //--------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InitializePooledComponentID(EntitySystem<TEntity> entitySystem, PoolManager componentPools)
        {
            var classId = GuidConstants.sEntityRegistryCollection.ToString();
            EntityBlueprintComponentInitializer.PrepareForUse(classId, componentPools, GuidConstants.sEntityRegistryCollection,
                EntityRegistryCollectionInitializer<TEntity>.Initializer, null, entitySystem.EntityPools);

            // Initialize the native pool that we'll use to store resources
            InitializeEntityRegistryPool();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ShutdownPooledComponentID()
        {
            ShutdownEntityRegistryPool();

            EntityBlueprintComponentInitializer.Shutdown(GuidConstants.sEntityRegistryCollection);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            // Release all the registries
            foreach(var entry in Registries)
            {
                ReleaseEntityRegistry(entry.Value);
            }
            Registries.Clear();
            Attributes = null;
        }

        //--------------------------------------------------------------------------
        //-- Public Methods                                                       --
        //--------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static EntityRegistryCollection<TEntity> Reserve(EntityRegistryCollectionAttributes attributes)
        {
            var component = Pool.Reserve();
            component.Attributes = attributes;

            // One registry per configured key is created, so TryRegister only finds keys listed in
            // the attributes.
            foreach(var registryEntry in attributes.Registries)
            {
                var registry = ReserveEntityRegistry();
                registry.Attributes = registryEntry.Key;

                component.Registries.Add(registryEntry.Key, registry);
            }

            return component;
        }

        //----------------------------------------------------------------------
        //-- EntityRegistry Pool Methods                                      --
        //----------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void InitializeEntityRegistryPool()
        {
            sEntityRegistryPool = new StackPool<EntityRegistry<TEntity>>();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ShutdownEntityRegistryPool()
        {
            sEntityRegistryPool = null;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static EntityRegistry<TEntity> ReserveEntityRegistry()
        {
            return sEntityRegistryPool.Reserve();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ReleaseEntityRegistry(EntityRegistry<TEntity> registry)
        {
            // Release clears the registry before it is returned to the pool.
            registry.Release();
            sEntityRegistryPool.Release(registry);
        }
    }

    //--------------------------------------------------------------------------
    //-- EntityRegistryCollectionInitializer                                  --
    //--------------------------------------------------------------------------
    /// <summary>
    /// Class that initializes the <see cref="EntityRegistryCollection{TEntity}"/> blueprint component.
    /// </summary>
    public static class EntityRegistryCollectionInitializer<TEntity> where TEntity : EntityType
    {
        //--------------------------------------------------------------------------
        //-- Public Static Methods                                                --
        //--------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Initializer(Entity<TEntity> entity, EntityBlueprintElement attributes, EntityBlueprint entityBlueprint)
        {
            // Only load this component if the entity has been tagged to use it
            if(entityBlueprint.Attributes.UseEntityRegistryCollection == false)
            {
                return;
            }

            // Create the registries this entity will use
            var component = entity.GetOrAddComponent<EntityRegistryCollection<TEntity>>();
            // The reserved component is held in a local variable only.
            component = EntityRegistryCollection<TEntity>.Reserve(entityBlueprint.Attributes.EntityRegistryCollectionAttributes);
        }
    }
}
