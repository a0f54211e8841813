/*
 * Builds the entity initializer that makes a blueprint entity a drop-off. The returned closure
 * keeps the event broadcaster, and each entity it runs on gets a pooled drop-off component and
 * then an attached event posted for it.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed partial class DropOffInitializer
    {
        #region Type Specific Initialization

        /// <summary>
        /// Marks the entity a drop-off and announces it, so the harvest processor lists it with
        /// its commander's drop-offs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Initializer(Entity<Sim> entity, EntityBlueprintElement attributes, EntityBlueprint entityBlueprint, IEventBroadcaster eventBroadcaster)
        {
            // attributes is cast with as, so an element of another type reaches Reserve as null.
            entity.AddComponent(DropOffComponent.Reserve(attributes as DropOffAttributes));
            // Posted after the component is added, so a handler that looks at the entity already
            // finds it a drop-off.
            eventBroadcaster.Post(DropOffComponentAttachedEvent.GetEvent(entity));
        }

        #endregion

        #region Initializer Construction

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static EntityInitializer<Sim> CreateInitializer(IEventBroadcaster eventBroadcaster)
        {
            // The lambda captures eventBroadcaster, so each initializer posts to the broadcaster
            // it was created with.
            EntityInitializer<Sim> dropOffInitializer =
                (entity, attributes, entityBlueprint) => Initializer(entity, attributes, entityBlueprint, eventBroadcaster);

            return dropOffInitializer;
        }

        #endregion
    }
}
