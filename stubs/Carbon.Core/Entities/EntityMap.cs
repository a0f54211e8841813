// Stands in for the absent engine: two-way map between the entities of two entity systems (sim and presentation).
using System.Collections.Generic;

namespace Carbon.Core.Entities
{
    public sealed class EntityMap<TFrom, TTo> where TFrom : EntityType where TTo : EntityType
    {
        private readonly Dictionary<Entity<TFrom>, Entity<TTo>> mForward = new Dictionary<Entity<TFrom>, Entity<TTo>>();
        private readonly Dictionary<Entity<TTo>, Entity<TFrom>> mBackward = new Dictionary<Entity<TTo>, Entity<TFrom>>();

        public void Add(Entity<TFrom> from, Entity<TTo> to)
        {
            mForward[from] = to;
            mBackward[to] = from;
        }

        public Entity<TTo> this[Entity<TFrom> from] => Map(from);

        public Entity<TTo> Map(Entity<TFrom> from)
        {
            TryMap(from, out var to);
            return to;
        }

        public bool TryMap(Entity<TFrom> from, out Entity<TTo> to)
        {
            return mForward.TryGetValue(from, out to) && to.IsValid;
        }

        public bool TryGetPresFromSim(Entity<TFrom> from, out Entity<TTo> to)
        {
            return TryMap(from, out to);
        }

        public bool FindMapping(Entity<TFrom> from, out Entity<TTo> to)
        {
            return TryMap(from, out to);
        }

        public bool TryMapBackwards(Entity<TTo> to, out Entity<TFrom> from)
        {
            return mBackward.TryGetValue(to, out from) && from.IsValid;
        }
    }
}
