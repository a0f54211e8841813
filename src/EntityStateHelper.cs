using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// Tag queries for entities. A null entity or an entity without a tags component always gives
    /// false.
    /// </summary>
    public static class EntityStateHelper
    {
        /// <summary>
        /// Determines if a given entity has the immobilized tag.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsImmobile(Entity<Sim> entity)
        {
            if (entity == null)
                return false;

            if (entity.HasComponent(InbuiltComponents.TagsLabel, out TagsComponent tagsComponent) == false)
                return false;

            return tagsComponent.Tags.HasFlag(Tag.Immobilized);
        }

        /// <summary>
        /// Determines if a given entity has the silenced tag.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsSilenced(Entity<Sim> entity)
        {
            if (entity == null)
                return false;

            if (entity.HasComponent(InbuiltComponents.TagsLabel, out TagsComponent tagsComponent) == false)
                return false;

            return tagsComponent.Tags.HasFlag(Tag.Silenced);
        }

        /// <summary>
        /// Determines if a given entity has the idling tag.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsIdling(Entity<Sim> entity, IdleConditionsFilter filter)
        {
            if (entity == null)
                return false;

            if (entity.HasComponent(InbuiltComponents.TagsLabel, out TagsComponent tagsComponent) == false)
                return false;

            // Tags are checked only after the null and component guards above.
            switch (filter)
            {
                case IdleConditionsFilter.IdleOutsideSharedVision:
                    // Counts as idle only while Idling is set and Visible is not.
                    return tagsComponent.Tags.HasFlag(Tag.Idling) && !tagsComponent.Tags.HasFlag(Tag.Visible);
                case IdleConditionsFilter.Idle:
                    return tagsComponent.Tags.HasFlag(Tag.Idling);
                default:
                    // Filters not listed here never report idling.
                    return false;
            }
        }
    }

    /// <summary>
    /// External event reporting the state a caster's ability orders moved to. It is pooled, and its
    /// fields are cleared on release.
    /// </summary>
    public sealed class AbilityOrdersExecutionStateChangedEvent : ExternalEvent<AbilityOrdersExecutionStateChangedEvent>
    {
        public Entity<Sim> CasterEntity { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public AbilityOrdersExecutionState ToState { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static AbilityOrdersExecutionStateChangedEvent()
        {

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override AbilityOrdersExecutionStateChangedEvent Clone()
        {
            return GetEvent(CasterEntity, ToState);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AbilityOrdersExecutionStateChangedEvent GetEvent(Entity<Sim> casterEntity, AbilityOrdersExecutionState toState)
        {
            AbilityOrdersExecutionStateChangedEvent newEvent = Reserve();
            newEvent.CasterEntity = casterEntity;
            newEvent.ToState = toState;
            return newEvent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            CasterEntity = null;
            ToState = default;
        }
    }
}
