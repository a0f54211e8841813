using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// The entities of a game by id, as the AI looks through them.
    /// </summary>
    public sealed class EntityIDMap<TEntity> where TEntity : EntityType
    {
        public readonly Collection<Entity<TEntity>> Values = new Collection<Entity<TEntity>>();

        public Entity<TEntity> this[int index] => Values[index];
    }
}
