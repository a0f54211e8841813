/*
 * Holds one list of registered entities together with the attributes that configured it. Instances
 * are pooled, and Release empties both so that a reused registry starts with nothing in it.
 */
using System.Runtime.CompilerServices;
using Carbon;
using Carbon.Attributes;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Pooling;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public class EntityRegistry<TEntity> : IReleasable where TEntity : EntityType
    {
        /// <summary>
        /// Readonly, so the same collection object lives as long as the registry. Registering adds
        /// to it and deregistering removes from it; the instance is never replaced.
        /// </summary>
        public readonly Collection<Entity<TEntity>> RegisteredEntities;

        private EntityRegistryAttributes mAttributes;
        public EntityRegistryAttributes Attributes
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mAttributes; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { mAttributes = value; }
        }
        private const int kMaximumCapacity = 20;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public EntityRegistry()
        {
            // kMaximumCapacity is passed straight to the collection's constructor.
            RegisteredEntities = new Collection<Entity<TEntity>>(kMaximumCapacity);
        }

        //--------------------------------------------------------------------------
        //-- Public Methods                                                       --
        //--------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Release()
        {
            // Called from ReleaseEntityRegistry just before the registry goes back onto the static
            // pool, so the next reserve finds no leftover attributes.
            Attributes = null;
            RegisteredEntities.Clear();
        }
    }
}
