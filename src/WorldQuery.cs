/*
 * Collects component types with Include and tests entities against them with Matches. Include
 * appends to the Included list and returns the same query, so calls can be chained and every
 * holder of this query sees the added types; Build returns the query unchanged.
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

    /// <summary>
    /// A query of the entities that carry every included component.
    /// </summary>
    public sealed class WorldQuery<TEntity> where TEntity : EntityType
    {
        public readonly EntitySystem<TEntity> EntitySystem;
        public readonly Collection<System.Type> Included;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public WorldQuery(EntitySystem<TEntity> entitySystem, Collection<System.Type> included)
        {
            EntitySystem = entitySystem;
            Included = included;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public WorldQuery<TEntity> Include<TComponent>() where TComponent : class
        {
            // A type included twice is simply listed twice; Matches then checks it twice and gives
            // the same answer.
            Included.Add(typeof(TComponent));
            return this;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public WorldQuery<TEntity> Build()
        {
            return this;
        }

        /// <summary>
        /// The entity carries every included component.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool Matches(Entity<TEntity> entity)
        {
            // An invalid entity never matches, even when no types are included.
            if (!entity.IsValid)
            {
                return false;
            }
            // Stops at the first missing component, so an empty Included list matches every valid
            // entity.
            for (int i = 0; i < Included.Count; ++i)
            {
                if (entity.GetComponentByType(Included[i]) == null)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
