using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// Gives an entity whose blueprint has a population its PopulationComponent (the population it
    /// takes, which the population processor counts in its commander's population inventory) and
    /// announces it.
    /// </summary>
    public static class PopulationInitializer
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Initializer(Entity<Sim> entity, EntityBlueprintElement attributes, EntityBlueprint entityBlueprint, IEventBroadcaster eventBroadcaster)
        {
            entity.AddComponent(PopulationComponent.Reserve(attributes as PopulationAttributes));
            eventBroadcaster.Post(PopulationComponentAttachedEvent.GetEvent(entity));
        }

        /// <summary>
        /// Builds a population initializer that announces each component on the broadcaster.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static EntityInitializer<Sim> CreateInitializer(IEventBroadcaster eventBroadcaster)
        {
            return (entity, attributes, entityBlueprint) => Initializer(entity, attributes, entityBlueprint, eventBroadcaster);
        }
    }
}
