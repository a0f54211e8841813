/*
 * Builds the blueprint initializer that asks for a trickle component. TrickleProcessor handles the
 * broadcast event and attaches the component with its states.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class TrickleInitializer
    {
        /// <summary>
        /// Attaches trickles only when the element lists some entries.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Initializer(
            Entity<Sim> entity,
            EntityBlueprintElement attributes,
            EntityBlueprint entityBlueprint,
            IEventBroadcaster eventBroadcaster)
        {
            // A direct cast, so an element of any other type throws InvalidCastException.
            var trickleAttributes = (TrickleAttributesCollection)attributes;
            if (trickleAttributes.TrickleEntries != null && trickleAttributes.TrickleEntries.Count > 0)
            {
                eventBroadcaster.BroadcastEvent(AttachTrickleComponentEvent.GetEvent(entity, trickleAttributes));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static EntityInitializer<Sim> CreateInitializer(IEventBroadcaster eventBroadcaster)
        {
            // The closure captures the broadcaster and reuses it for every entity it initialises.
            return delegate(Entity<Sim> entity, EntityBlueprintElement attributes, EntityBlueprint entityBlueprint)
            {
                Initializer(entity, attributes, entityBlueprint, eventBroadcaster);
            };
        }
    }
}
