/*
 * Wraps an entity so that its debug name is built only when ToString is called, through
 * EntityNameProvider; passing the struct around creates no string until it is formatted.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;


namespace Carbon.Simulation
{
    public struct EntityDebugDisplayName<TEntity> where TEntity : EntityType
    {
        public readonly Entity<TEntity> Entity;


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public EntityDebugDisplayName(Entity<TEntity> entity)
        {
            Entity = entity;	
        }

        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override string ToString()
        {
            return EntityNameProvider.GetDebugDisplayName(Entity);
        }
    }
}
