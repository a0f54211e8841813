/*
 * Builds an entity's debug name from its Id alone; an entity with Id 42 gives "Entity Id: 42".
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;


namespace Carbon.Simulation
{
    public static class EntityNameProvider
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static string GetDebugDisplayName<TEntity>(Entity<TEntity> entity) where TEntity : EntityType
        {
            return $"Entity Id: {entity.Id}";
        }
    }
}
