/*
 * Pooled synchronous event that announces a new ability order: its ID, the commander, the ability,
 * the casters and the targets. The constructor allocates the two collections once per instance.
 * GetEvent reserves an instance, sets the single-value fields and appends the given casters and
 * targets. OnEventReleased resets the ID, commander and ability and empties both collections, so
 * the next Reserve starts from an empty order.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.IO.Streams;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
#pragma warning disable 0612
    public sealed class AbilityOrderCreatedEvent : SynchronousEvent<AbilityOrderCreatedEvent>
    {
        public ID<IAbilityOrderID> AbilityOrderID { get; private set; }
        public Entity<Sim> Commander { get; private set; }
        public AbilityAttributes Ability { get; private set; }
        public Collection<Entity<Sim>> Casters { get; private set; }
        public Collection<Target<Sim>> Targets { get; private set; }
        
        /// <summary>
        /// Parameterless constructor required for pooling; not intended for use from code.
        /// </summary>
        [System.Obsolete("Parameterless constructor required for pooling; not intended for use from code.")]
        public AbilityOrderCreatedEvent()
        {
            AbilityOrderID = ID<IAbilityOrderID>.None;
            Commander = Entity<Sim>.None;
            Ability = null;
            // Initial capacities are 160 casters and 2 targets; the collections are created only
            // here and are reused across reservations.
            Casters = new Collection<Entity<Sim>>(160);
            Targets = new Collection<Target<Sim>>(2);
        }

        public static AbilityOrderCreatedEvent GetEvent(ID<IAbilityOrderID> abilityOrderID, Entity<Sim> commander, AbilityAttributes ability, Collection<Entity<Sim>> casters, Collection<Target<Sim>> targets)
        {
            AbilityOrderCreatedEvent event_order = Reserve();

            event_order.AbilityOrderID = abilityOrderID;
            event_order.Commander = commander;
            event_order.Ability = ability;
            // Appending into the instance's own collections copies the caller's entries, so the
            // caller may reuse or clear its lists after this returns.
            event_order.Casters.AddRange(casters);
            event_order.Targets.AddRange(targets);

            return event_order;
        }
        
        protected override void OnEventReleased()
        {
            AbilityOrderID = ID<IAbilityOrderID>.None;
            Commander = Entity<Sim>.None;
            Ability = null;
            Casters.Clear();
            Targets.Clear();
        }
    }
}
