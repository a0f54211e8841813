using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
    public sealed partial class DropOffInitializer
    {
        #region Initializer Construction

        /// <summary>
        /// Builds a drop-off initializer whose type-specific step captures the broadcaster, so
        /// every entity it initializes runs Initializer with that same broadcaster.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static EntityInitializer<Sim> CreateInitializer(IEventBroadcaster eventBroadcaster)
        {
            EntityInitializer<Sim> dropOffInitializer = EntityInitializer<Sim>.Create(eventBroadcaster);

            dropOffInitializer.AddTypeSpecificInitialization(
                (entity, attributes, entityBlueprint) => Initializer(entity, attributes, entityBlueprint, eventBroadcaster));

            return dropOffInitializer;
        }

        #endregion
    }
}
