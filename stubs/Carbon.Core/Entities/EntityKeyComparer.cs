// Stands in for the absent engine: orders entity keys by id, then generation, so sorted collections keyed by entity iterate the same on every machine.
using System.Collections.Generic;

namespace Carbon.Core.Entities
{
    public sealed class EntityKeyComparer<T> : IComparer<Entity<T>> where T : EntityType
    {
        public int Compare(Entity<T> x, Entity<T> y)
        {
            int byId = x.Id.CompareTo(y.Id);
            return byId != 0 ? byId : x.Generation.CompareTo(y.Generation);
        }
    }
}
