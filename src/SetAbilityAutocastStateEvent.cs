/*
 * Carries an autocast setting for one ability of one caster as a pooled synchronous event;
 * UninitializedAbilityState posts it with autocastActive true when an ability should start
 * autocasting. GetEvent fills a blank instance from the base class's parameterless GetEvent, and
 * OnEventReleased defaults all three properties.
 */
namespace Carbon.Simulation
{
    using Carbon.Core.Entities;
    using Carbon.Core.Events;
    using Carbon.Simulation.Data;
    using System.Runtime.CompilerServices;

    #region SetAbilityAutocastStateEvent

    public class SetAbilityAutocastStateEvent : SynchronousEvent<SetAbilityAutocastStateEvent>
    {
        public Entity<Sim> CasterEntity { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        public AbilityAttributes Ability { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        public bool AutocastActive { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SetAbilityAutocastStateEvent GetEvent(
            Entity<Sim> casterEntity,
            AbilityAttributes ability,
            bool autocastActive)
        {
            var instance = GetEvent();
            instance.CasterEntity = casterEntity;
            instance.Ability = ability;
            instance.AutocastActive = autocastActive;
            return instance;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            // Resetting AutocastActive to false as well keeps a reused instance from carrying an
            // old true value.
            this.CasterEntity = default;
            this.Ability = default;
            this.AutocastActive = default;
        }
    }

    #endregion
}
