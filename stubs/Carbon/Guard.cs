// Stands in for the absent engine: argument guards that fail loudly on what a caller must not pass.
using System;
using Carbon.Core.Entities;

namespace Carbon
{
    public static class Guard
    {
        public static void IsValid<TEntity>(Entity<TEntity> entity) where TEntity : EntityType
        {
            if (!entity.IsValid)
            {
                throw new ArgumentException($"{entity} is not a valid entity.");
            }
        }
    }
}
