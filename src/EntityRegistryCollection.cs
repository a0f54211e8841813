/*
 * Gives an entity a set of entity registries, one for each entry in its
 * EntityRegistryCollectionAttributes, and pools both the component and the registries inside it.
 * Reserve takes a pooled component and fills Registries with registries drawn from a static
 * StackPool; OnPoolObjectReleased hands them back to that pool and empties the dictionary. The
 * static pool exists only between InitializePooledComponentID and ShutdownPooledComponentID, so
 * every reserve and release must happen in that span. EntityRegistryCollectionInitializer attaches
 * a reserved collection built from the entity's blueprint element, which it casts to
 * EntityRegistryCollectionAttributes.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon;
using Carbon.Attributes;
using Carbon.Core.Entities;
using Carbon.Core.Pooling;
using Carbon.Simulation.Data;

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
        /// <summary>
        /// Keyed by each entry's Key.Target, and lookups use the key type's own equality. The
        /// capacity of 5 only sizes the dictionary up front; more entries still fit.
        /// </summary>
        public readonly Dictionary<EntityRegistryKeyAttributes, EntityRegistry<TEntity>> Registries = new Dictionary<EntityRegistryKeyAttributes, EntityRegistry<TEntity>>(kExpectedEntryRegistries);

        //--------------------------------------------------------------------------
        //-- Private Members                                                      --
        //--------------------------------------------------------------------------
        private const int kExpectedEntryRegistries = 5;

        /// <summary>
        /// Static, so one pool is shared by every collection of the same TEntity, and each closed
        /// generic type gets its own pool.
        /// </summary>
        private static StackPool<EntityRegistry<TEntity>> sEntityRegistryPool;

        //--------------------------------------------------------------------------
        //-- PooledComponentBase Methods                                          --
        //--------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static new void InitializePooledComponentID(EntitySystem<TEntity> entitySystem, PoolManager componentPools)
        {
            // The base component setup runs before the registry pool is created.
            PooledComponentBase<TEntity, EntityRegistryCollection<TEntity>>.InitializePooledComponentID(entitySystem, componentPools);

            // Initialize the native pool that we'll use to store resources
            InitializeEntityRegistryPool();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static new void ShutdownPooledComponentID()
        {
            // Teardown runs in the opposite order to initialization: the registry pool is dropped
            // before the base shutdown.
            ShutdownEntityRegistryPool();

            PooledComponentBase<TEntity, EntityRegistryCollection<TEntity>>.ShutdownPooledComponentID();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            // Release all the registries
            foreach(var entry in Registries)
            {
                // Each registry is cleared and pushed back onto the static pool before the
                // dictionary loses its reference to it. The dictionary itself is not changed until
                // the loop has finished, so enumerating it here is allowed.
                ReleaseEntityRegistry(entry.Value);
            }
            // Emptied so the pooled component holds no registries while idle; the next Reserve
            // fills it again from its attributes.
            Registries.Clear();
            Attributes = null;
        }

        //--------------------------------------------------------------------------
        //-- Public Methods                                                       --
        //--------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static EntityRegistryCollection<TEntity> Reserve(EntityRegistryCollectionAttributes attributes)
        {
            // Takes a component from the base pool; OnPoolObjectReleased left its Registries
            // empty.
            var component = Reserve();
            component.Attributes = attributes;

            // One registry per configured key is created, so TryRegister only finds keys listed in
            // the attributes. An owner without attributes, or whose attributes list no
            // registries, gets none.
            if (attributes == null || attributes.EntityRegistries == null)
            {
                return component;
            }
            foreach(var registryEntry in attributes.EntityRegistries)
            {
                var registry = ReserveEntityRegistry();
                // The whole configuration entry is kept on the registry, not only its key.
                registry.Attributes = registryEntry;

                // Dictionary.Add throws if two entries share a Key.Target. For example, entries
                // keyed A and B give Registries {A: r1, B: r2}.
                component.Registries.Add(registryEntry.Key.Target, registry);
            }

            return component;
        }

        //----------------------------------------------------------------------
        //-- EntityRegistry Pool Methods                                      --
        //----------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void InitializeEntityRegistryPool()
        {
            // A new pool is made on each initialization, so no registries are carried over from an
            // earlier run.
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
            // Requires InitializeEntityRegistryPool to have run first; before that, and after
            // shutdown, the field is null.
            return sEntityRegistryPool.Reserve();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ReleaseEntityRegistry(EntityRegistry<TEntity> registry)
        {
            // Cleared before pooling, so a registry reserved later holds no entities and no
            // attributes.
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
            // Create the registries this entity will use
            entity.AttachComponent(EntityRegistryCollection<TEntity>.Reserve((EntityRegistryCollectionAttributes)attributes));
        }
    }
}
