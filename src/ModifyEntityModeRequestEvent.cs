/*
 * Pooled event asking for an entity to switch modes. GetEvent reserves an instance and fills in
 * entity and mode, EntityModeProcessor handles it by transitioning the entity, and release clears
 * both fields so a reused instance starts empty.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
    public sealed class ModifyEntityModeRequestEvent : ExternalEvent<ModifyEntityModeRequestEvent>
    {
        public Entity<Sim> Entity { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        public EntityMode ModeToEnter { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static ModifyEntityModeRequestEvent()
        {

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            Entity = null;
            ModeToEnter = default;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ModifyEntityModeRequestEvent Clone()
        {
            // Clone reserves a fresh pooled event with the same entity and mode.
            return GetEvent(Entity, ModeToEnter);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ModifyEntityModeRequestEvent GetEvent(Entity<Sim> entity, EntityMode modeToEnter)
        {
            // An entity without a mode component turns the request into a no-op in
            // EntityModeProcessor.
            ModifyEntityModeRequestEvent requestEvent = Reserve();
            requestEvent.Entity = entity;
            requestEvent.ModeToEnter = modeToEnter;
            return requestEvent;
        }
    }
}
