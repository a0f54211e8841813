/*
 * Carries a request naming an entity, an ability object and a ModificationOperation to apply to
 * the entity's ability collection, as a pooled event. GetEvent fills a blank instance from the
 * base class's parameterless GetEvent, and Clone builds a second instance with the same three
 * values through it. OnEventReleased defaults all three, so nothing is carried into the instance's
 * next use.
 */
namespace Carbon.Simulation
{
    using Carbon.Core;
    using Carbon.Core.Entities;
    using Carbon.Core.Events;
    using Carbon.Simulation.Data;
    using System.Runtime.CompilerServices;

    #region AbilityCollectionModifyRequestEvent

    public sealed class ModifyAbilityCollectionRequestEvent : ExternalEvent<ModifyAbilityCollectionRequestEvent>
    {
        public Entity<Sim> Entity { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        public AbilityObjectBase Ability { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        public ModificationOperation Operation { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        static ModifyAbilityCollectionRequestEvent()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ModifyAbilityCollectionRequestEvent Clone()
        {
            // All three values are passed on, so the copy describes the same operation on the same
            // entity and ability.
            return GetEvent(this.Entity, this.Ability, this.Operation);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ModifyAbilityCollectionRequestEvent GetEvent(
            Entity<Sim> entity,
            AbilityObjectBase ability,
            ModificationOperation operation)
        {
            var instance = GetEvent();
            instance.Entity = entity;
            instance.Ability = ability;
            instance.Operation = operation;
            return instance;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            // Operation goes back to its default enum value as well, not only the two references.
            this.Entity = default;
            this.Ability = default;
            this.Operation = default;
        }
    }

    #endregion
}
