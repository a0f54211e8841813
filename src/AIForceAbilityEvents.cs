/*
 * Two pooled synchronous events announce that an ability activation map was added to or removed
 * from the AI forces activator. Each wraps one AIGroupAbilityActivationMap that only its GetEvent
 * factory sets, derives the group entity and group member from it, and clears it when the pool
 * takes the event back. After release both derived properties return Entity<Sim>.Invalid instead
 * of reading a null map.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Pooling;
using Carbon.Core.Events;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// Event to signal when an Ability has been removed to the AI Forces activator.
    /// </summary>
    public sealed class AIGroupAbilityRemovedEvent : SynchronousEvent<AIGroupAbilityRemovedEvent>
    {

        /// <summary>
        /// Backing field of Ability; null before GetEvent fills it and again after release.
        /// </summary>
        private AIGroupAbilityActivationMap ability;
        /// <summary>
        /// Ability associated with the Event.
        /// </summary>
        /// <summary>
        /// The group the ability belongs to (the entity its map is used by) and the member whose
        /// grid it is.
        /// </summary>
        public Entity<Sim> Entity => Ability == null ? Entity<Sim>.Invalid : Ability.Target;

        /// <summary>
        /// Like Entity, falls back to Entity&lt;Sim&gt;.Invalid when no map is attached, so reading
        /// a released event does not dereference null.
        /// </summary>
        public Entity<Sim> GroupMember => Ability == null ? Entity<Sim>.Invalid : Ability.ActivationGrid;

        /// <summary>
        /// The setter is private, so a map can only be attached through GetEvent.
        /// </summary>
        public AIGroupAbilityActivationMap Ability
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => ability;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set => ability = value;
        }

        /// <summary>
        /// Get the Event from the pool.
        /// </summary>
        /// <param name="ability">Ability associated with the event.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AIGroupAbilityRemovedEvent GetEvent(AIGroupAbilityActivationMap ability)
        {
            // Takes an instance from the event pool; the map passed in replaces whatever it held.
            var @event = GetEvent();

            @event.Ability = ability;

            return @event;
        }

        /// <summary>
        /// Called when the entity is release from the event pool.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            // The default of this reference type is null, which makes Entity and GroupMember
            // return Invalid.
            Ability = default(AIGroupAbilityActivationMap);
        }
    }

    /// <summary>
    /// Event to signal when an Ability has been added to the AI Forces activator.
    /// </summary>
    public sealed class AIGroupAbilityAddedEvent : SynchronousEvent<AIGroupAbilityAddedEvent>
    {
        /// <summary>
        /// Same role as in the removed event: null outside the span between GetEvent and release.
        /// </summary>
        private AIGroupAbilityActivationMap ability;
        /// <summary>
        /// The Ability associated with the Event.
        /// </summary>
        /// <summary>
        /// The group the ability belongs to (the entity its map is used by) and the member whose
        /// grid it is.
        /// </summary>
        public Entity<Sim> Entity => Ability == null ? Entity<Sim>.Invalid : Ability.Target;

        public Entity<Sim> GroupMember => Ability == null ? Entity<Sim>.Invalid : Ability.ActivationGrid;

        public AIGroupAbilityActivationMap Ability
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => ability;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set => ability = value;
        }

        /// <summary>
        /// Get the Event from the pool.
        /// </summary>
        /// <param name="ability">Ability associated with the event.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AIGroupAbilityAddedEvent GetEvent(AIGroupAbilityActivationMap ability)
        {
            // The instance may be recycled; the map passed in overwrites the cleared field.
            AIGroupAbilityAddedEvent @event = GetEvent();

            @event.Ability = ability;

            return @event;
        }

        /// <summary>
        /// Called when the entity is release from the event pool.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            // Clearing the map here makes Entity and GroupMember return Invalid until the next
            // GetEvent.
            Ability = default(AIGroupAbilityActivationMap);
        }
    }
}
