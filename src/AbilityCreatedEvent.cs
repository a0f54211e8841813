/*
 * Carries the caster entity and the ability object of a newly created ability as a pooled event.
 * GetEvent fills a blank instance from the base class's parameterless GetEvent, Clone rebuilds a
 * copy through it, and OnEventReleased defaults both properties.
 */
namespace Carbon.Simulation
{
    using Carbon.Core.Entities;
    using Carbon.Core.Events;
    using Carbon.Simulation.Data;
    using System.Runtime.CompilerServices;

    #region AbilityCreatedEvent

    public sealed class AbilityCreatedEvent : ExternalEvent<AbilityCreatedEvent>
    {
        public Entity<Sim> CasterEntity { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        /// <summary>
        /// Holds the AbilityObjectBase itself, not its attributes as AbilityCastedEvent does.
        /// </summary>
        public AbilityObjectBase Ability { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static AbilityCreatedEvent()
        {
        }

        #region Construction and pooling

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override AbilityCreatedEvent Clone()
        {
            return GetEvent(this.CasterEntity, this.Ability);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AbilityCreatedEvent GetEvent(
            Entity<Sim> casterEntity,
            AbilityObjectBase ability)
        {
            var instance = GetEvent();
            instance.CasterEntity = casterEntity;
            instance.Ability = ability;
            return instance;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            // Defaulting the ability reference on release keeps a reused instance from holding the
            // previous ability object.
            this.CasterEntity = default;
            this.Ability = default;
        }

        #endregion
    }

    #endregion
}
