/*
 * A pooled synchronous event that asks for an ability to be queued as an order. It carries the
 * issuing commander, the ability, one or more caster entities, one or more targets, a queue
 * option, and optional callbacks for when the order is initialised and when it is fulfilled. Three
 * GetEvent overloads fill it from collections or from single values, and OnEventReleased empties
 * it again. Its two collections are created once per instance and never replaced, so each fill
 * relies on them being empty when it starts.
 */
#region

using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

#endregion

namespace Carbon.Simulation
{
    public sealed class EnqueueAbilityOrderEvent : SynchronousEvent<EnqueueAbilityOrderEvent>
    {
        /// <summary>
        /// Readonly and allocated with the instance. It is filled by GetEvent and emptied by
        /// OnEventReleased, never reassigned, so a reference to it stays the same across uses while
        /// its contents change.
        /// </summary>
        public readonly Collection<Entity<Sim>> CasterEntities = new Collection<Entity<Sim>>();

        public readonly Collection<Target<Sim>> Targets = new Collection<Target<Sim>>();

        private OrderQueueOption queueOption;
        private AbilityOrderInitialisedDelegate abilityOrderInitialised;
        private AbilityOrderFulfilledDelegate abilityOrderFulfilled;

        public Entity<Sim> IssuingCommander { get; private set; }

        public AbilityAttributes Ability { get; private set; }

        public OrderQueueOption QueueOption
        {
            get => queueOption;
            private set => queueOption = value;
        }

        public AbilityOrderInitialisedDelegate OnAbilityOrderInitialised
        {
            get => abilityOrderInitialised;
            private set => abilityOrderInitialised = value;
        }

        public AbilityOrderFulfilledDelegate OnAbilityOrderFulfilled
        {
            get => abilityOrderFulfilled;
            private set => abilityOrderFulfilled = value;
        }

        /// <summary>
        /// Both callbacks default to null when left out, so code reading OnAbilityOrderInitialised
        /// or OnAbilityOrderFulfilled must allow either to be absent.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static EnqueueAbilityOrderEvent GetEvent(
            Entity<Sim> issuingCommander,
            AbilityAttributes ability,
            Collection<Entity<Sim>> casters,
            Collection<Target<Sim>> targets,
            OrderQueueOption queueOption,
            AbilityOrderFulfilledDelegate onAbilityOrderFulfilled = null,
            AbilityOrderInitialisedDelegate onAbilityOrderInitialised = null
        )
        {
            // Both the pooled path and the new path run the same assignments below, so either way
            // every field is set.
            var finalEvent = CheckCanUseCachedEvent()
                ? RequestNewEvent()
                : new EnqueueAbilityOrderEvent();

            finalEvent.IssuingCommander = issuingCommander;
            finalEvent.Ability = ability;
            finalEvent.queueOption = queueOption;
            finalEvent.abilityOrderInitialised = onAbilityOrderInitialised;
            finalEvent.abilityOrderFulfilled = onAbilityOrderFulfilled;

            // UnionWith adds the caller's items into this event's own collections. The event keeps
            // no reference to the collection objects passed in.
            finalEvent.CasterEntities.UnionWith(casters);
            finalEvent.Targets.UnionWith(targets);

            return finalEvent;
        }

        /// <summary>
        /// Single-caster form: the caster is added as an entry of CasterEntities, while the targets
        /// still come from a collection.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static EnqueueAbilityOrderEvent GetEvent(
            Entity<Sim> issuingCommander,
            AbilityAttributes ability,
            Entity<Sim> casterEntity,
            Collection<Target<Sim>> targets,
            OrderQueueOption queueOption,
            AbilityOrderFulfilledDelegate onAbilityOrderFulfilled = null,
            AbilityOrderInitialisedDelegate onAbilityOrderInitialised = null
        )
        {
            var finalEvent = CheckCanUseCachedEvent()
                ? RequestNewEvent()
                : new EnqueueAbilityOrderEvent();

            finalEvent.IssuingCommander = issuingCommander;
            finalEvent.Ability = ability;
            finalEvent.queueOption = queueOption;
            finalEvent.CasterEntities.Add(casterEntity);
            finalEvent.abilityOrderInitialised = onAbilityOrderInitialised;
            finalEvent.abilityOrderFulfilled = onAbilityOrderFulfilled;
            finalEvent.Targets.UnionWith(targets);

            return finalEvent;
        }

        /// <summary>
        /// Single-caster, single-target form. For example, one unit ordered at one target leaves
        /// both CasterEntities and Targets with one entry each.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static EnqueueAbilityOrderEvent GetEvent(
            Entity<Sim> issuingCommander,
            AbilityAttributes ability,
            Entity<Sim> casterEntity,
            Target<Sim> target,
            OrderQueueOption queueOption,
            AbilityOrderFulfilledDelegate onAbilityOrderFulfilled = null,
            AbilityOrderInitialisedDelegate onAbilityOrderInitialised = null
        )
        {
            var finalEvent = CheckCanUseCachedEvent()
                ? RequestNewEvent()
                : new EnqueueAbilityOrderEvent();

            finalEvent.IssuingCommander = issuingCommander;
            finalEvent.Ability = ability;
            finalEvent.queueOption = queueOption;
            finalEvent.CasterEntities.Add(casterEntity);
            finalEvent.abilityOrderInitialised = onAbilityOrderInitialised;
            finalEvent.abilityOrderFulfilled = onAbilityOrderFulfilled;
            finalEvent.Targets.Add(target);

            return finalEvent;
        }

        /// <summary>
        /// Clears both collections as well as resetting the scalar fields and delegates. Without
        /// the Clear calls, a later GetEvent on this instance would add to the previous casters and
        /// targets.
        /// </summary>
        protected override void OnEventReleased()
        {
            IssuingCommander = default;
            Ability = default;
            queueOption = default;
            CasterEntities.Clear();
            abilityOrderInitialised = default;
            abilityOrderFulfilled = default;
            Targets.Clear();
        }
    }
}
