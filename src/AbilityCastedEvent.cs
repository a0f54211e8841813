/*
 * Carries one ability cast as a pooled event: the caster entity, the cast ability's attributes and
 * its target. The static GetEvent overload takes a blank instance from the base class's
 * parameterless GetEvent and fills the three properties. Clone builds its copy through that same
 * overload. OnEventReleased puts all three back to default, so a reused instance holds nothing
 * from its last cast.
 */
namespace Carbon.Simulation
{
    using Carbon.Core;
    using Carbon.Core.Entities;
    using Carbon.Core.Events;
    using Carbon.Simulation.Data;
    using System.Runtime.CompilerServices;

    #region AbilityCastedEvent

    public sealed class AbilityCastedEvent : ExternalEvent<AbilityCastedEvent>
    {
        public Entity<Sim> CasterEntity { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        public AbilityAttributes Ability { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        public Target<Sim> AbilityTarget { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        #region Construction and pooling

        [MethodImpl(MethodImplOptions.NoInlining)]
        static AbilityCastedEvent()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override AbilityCastedEvent Clone()
        {
            // The copy is a second instance with the same three values, so releasing one leaves
            // the other's properties untouched.
            return GetEvent(this.CasterEntity, this.Ability, this.AbilityTarget);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AbilityCastedEvent GetEvent(
            Entity<Sim> casterEntity,
            AbilityAttributes ability,
            Target<Sim> abilityTarget)
        {
            var instance = GetEvent();
            instance.CasterEntity = casterEntity;
            instance.Ability = ability;
            instance.AbilityTarget = abilityTarget;
            return instance;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            this.CasterEntity = default;
            this.Ability = default;
            this.AbilityTarget = default;
        }

        #endregion
    }

    #endregion
}
