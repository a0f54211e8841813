using Carbon.Core.Events;
using Carbon.Simulation.Data;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// Builds the initializer for entity activation.
    /// </summary>
    public sealed class EntityActivationInitializer
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static EntityInitializer<Sim> CreateInitializer(IEventBroadcaster eventBroadcaster)
        {
            // The lambda captures the broadcaster, so each initializer is tied to the broadcaster
            // it was created with.
            return new EntityInitializer<Sim>((entity, attributes, entityBlueprint) => Initializer(entity, attributes, entityBlueprint, eventBroadcaster));
        }

    }
}
