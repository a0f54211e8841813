/*
 * Wraps an entity system in a readonly struct; All returns the struct itself, and Query starts a
 * WorldQuery over the same system.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    using System.Collections.Generic;

    public readonly struct WorldEntities<TEntity> where TEntity : EntityType
    {
        private readonly EntitySystem<TEntity> mEntitySystem;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public WorldEntities(EntitySystem<TEntity> entitySystem)
        {
            mEntitySystem = entitySystem;
        }

        /// <summary>
        /// Returns a copy of this struct, which refers to the same entity system.
        /// </summary>
        public WorldEntities<TEntity> All => this;

        /// <summary>
        /// Each read makes a new empty include list, so types included in one query never show up
        /// in another.
        /// </summary>
        public WorldQuery<TEntity> Query => new WorldQuery<TEntity>(mEntitySystem, new Collection<System.Type>());

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public T GetSingleton<T>() where T : class, new()
        {
            return new T();
        }
    }
}
