using Carbon.Core.Events;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed partial class FogOfWarInitializer
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static EntityInitializer<Sim> CreateInitializer(IEventBroadcaster eventBroadcaster)
        {
            EntityInitializer<Sim> initializer = delegate(Entity<Sim> entity, EntityBlueprintElement attributes, EntityBlueprint entityBlueprint)
            {
                Initializer(entity, attributes, eventBroadcaster);
            };
            return initializer;
        }

        /// <summary>
        /// The entity gets its fog-of-war component from the element, and the fog of war is told
        /// that it can now be spotted.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void Initializer(Entity<Sim> entity, EntityBlueprintElement attributes, IEventBroadcaster eventBroadcaster)
        {
            entity.AddComponent(FogOfWarComponent.Reserve((FogOfWarAttributes)attributes));
            eventBroadcaster.BroadcastEvent(FogOfWarComponentAttachedEvent.GetEvent(entity));
        }
    }
}
