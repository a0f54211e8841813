/*
 * Adds two query shortcuts to any entity system. QueryAlive selects entities carrying the Alive
 * component and QueryDead selects those carrying Dead, each through a single HasAll filter.
 */
using Carbon.Core.Entities;

namespace Carbon.Simulation
{
    public static class EntitySystemExtensions
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static EntityQuery<TEntity> QueryAlive<TEntity>(this EntitySystem<TEntity> entitySystem)
            where TEntity : EntityType
        {
            // HasAll with one type matches on that component alone.
            return entitySystem.Query(query => query.HasAll<Alive>());
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static EntityQuery<TEntity> QueryDead<TEntity>(this EntitySystem<TEntity> entitySystem)
            where TEntity : EntityType
        {
            return entitySystem.Query(query => query.HasAll<Dead>());
        }
    }
}
