using System.Runtime.CompilerServices;
using Carbon.Core.Entities;

namespace Carbon.Simulation
{
    /// <summary>
    /// Component checks that treat the HUD and no-HUD component variants as the same capability.
    /// </summary>
    public static class InteractionHelper
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsPlayerControllable<TEntity>(Entity<TEntity> entity)
            where TEntity : EntityType
        {
            // True if either variant is present. An entity with neither is not controllable.
            return entity.Has<PlayerControllableComponent<TEntity>>() || entity.Has<PlayerControllableNoHUDComponent<TEntity>>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsTargetable<TEntity>(Entity<TEntity> entity)
            where TEntity : EntityType
        {
            // True if either targetable variant is present.
            return entity.Has<TargetableComponent<TEntity>>() || entity.Has<TargetableNoHUDComponent<TEntity>>();
        }
    }
}
