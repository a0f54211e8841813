/*
 * Carries a caster entity and the live Ability object for a cast as a pooled synchronous event.
 * GetEvent fills a blank instance from the base class's parameterless GetEvent, and
 * OnEventReleased defaults both properties. Unlike AbilityCastedEvent, which holds only
 * attributes, it defines no Clone.
 */
namespace Carbon.Simulation
{
    using Carbon.Core.Entities;
    using Carbon.Core.Events;
    using Carbon.Simulation.Data;
    using System.Runtime.CompilerServices;

    #region CastEvent

    public sealed class CastAbilityEvent : SynchronousEvent<CastAbilityEvent>
    {
        public Entity<Sim> CasterEntity { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)]  private set; }

        public Ability Ability { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static CastAbilityEvent GetEvent(Entity<Sim> casterEntity, Ability ability)
        {
            CastAbilityEvent instance = GetEvent();
            instance.CasterEntity = casterEntity;
            instance.Ability = ability;
            return instance;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            this.CasterEntity = default;
            this.Ability = default;
        }
    }

    #endregion
}
