using Carbon.Core.Collections;
using Carbon.Core.Entities;

namespace Carbon.Simulation
{
    /// <summary>
    /// The resource nodes around a harvester that it may be assigned to, and the nearest of them;
    /// the harvester initializer gives it to every harvester.
    /// </summary>
    public sealed class HarvesterNodeProximityComponent
    {
        public readonly Collection<Entity<Sim>> NearbyResourceNodes = new Collection<Entity<Sim>>(4);

        public Entity<Sim> NearestResourceNode;
    }
}
