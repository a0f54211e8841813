/*
 * Wraps a player's entity, deriving a world and an ID from it and handing component lookups to it.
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

    public readonly struct PlayerEntity
    {
        public readonly Entity<Sim> Entity;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public PlayerEntity(Entity<Sim> entity)
        {
            Entity = entity;
        }

        /// <summary>
        /// Builds a new world wrapper on each access, with the entity as its context.
        /// </summary>
        public PlayerWorld World => new PlayerWorld(Entity);

        /// <summary>
        /// The ID index is the entity's Id.
        /// </summary>
        public PlayerEntityID ID => new PlayerEntityID(Entity.Id);

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public T GetComponent<T>() where T : class
        {
            return Entity.GetComponent<T>();
        }
    }
}
