using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// Interaction checks by the flags of the entity's interaction attributes; an entity whose
    /// blueprint has none is neither controllable nor targetable.
    /// </summary>
    public static class InteractionHelper
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsPlayerControllable<TEntity>(Entity<TEntity> entity)
            where TEntity : EntityType
        {
            // An entity without interaction attributes is not controllable.
            InteractionAttributes attributes = GetInteractionAttributes(entity);
            return attributes != null && attributes.PlayerControllable;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsTargetable<TEntity>(Entity<TEntity> entity)
            where TEntity : EntityType
        {
            InteractionAttributes attributes = GetInteractionAttributes(entity);
            return attributes != null && attributes.Targetable;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static InteractionAttributes GetInteractionAttributes<TEntity>(Entity<TEntity> entity)
            where TEntity : EntityType
        {
            EntityBlueprint blueprint = entity.IsValid ? entity.GetComponent<EntityInitializationComponent<TEntity>>()?.Blueprint : null;
            return blueprint?.FindElement<InteractionAttributes>();
        }
    }
}
