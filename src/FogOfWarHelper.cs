using System.Runtime.CompilerServices;
using Carbon.Core.Entities;

namespace Carbon.Simulation
{
    /// <summary>
    /// Generic shortcuts to an entity's fog-of-war component.
    /// </summary>
    public static class FogOfWarHelper
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TargetIsSeenByCommander<TEntity, TFogOfWarComponent>(Target<TEntity> target, Entity<TEntity> commander)
            where TEntity : EntityType
            where TFogOfWarComponent : FogOfWarComponentBase<TEntity, TFogOfWarComponent>, new()
        {
            return EntityIsSeenByCommander<TEntity, TFogOfWarComponent>(target.TargetEntity, commander);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TargetIsSpottedByCommander<TEntity, TFogOfWarComponent>(Target<TEntity> target, Entity<TEntity> commander)
            where TEntity : EntityType
            where TFogOfWarComponent : FogOfWarComponentBase<TEntity, TFogOfWarComponent>, new()
        {
            return EntityIsSpottedByCommander<TEntity, TFogOfWarComponent>(target.TargetEntity, commander);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool EntityIsSeenByCommander<TEntity, TFogOfWarComponent>(Entity<TEntity> entity, Entity<TEntity> commander)
            where TEntity : EntityType
            where TFogOfWarComponent : FogOfWarComponentBase<TEntity, TFogOfWarComponent>, new()
        {
            // Get is called without a check, so the entity must carry TFogOfWarComponent.
            return entity.Get<TFogOfWarComponent>().IsSeenByCommander(commander);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool EntityIsSpottedByCommander<TEntity, TFogOfWarComponent>(Entity<TEntity> entity, Entity<TEntity> commander)
            where TEntity : EntityType
            where TFogOfWarComponent : FogOfWarComponentBase<TEntity, TFogOfWarComponent>, new()
        {
            return entity.Get<TFogOfWarComponent>().IsSpottedByCommander(commander);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool EntityIsMemorable<TEntity, TFogOfWarComponent>(Entity<TEntity> entity)
            where TEntity : EntityType
            where TFogOfWarComponent : FogOfWarComponentBase<TEntity, TFogOfWarComponent>, new()
        {
            return entity.Get<TFogOfWarComponent>().EntityIsMemorable;
        }
    }
}
