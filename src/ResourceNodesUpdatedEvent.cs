using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// The resource nodes an AI commander harvests changed (one appeared or went).
    /// </summary>
    public sealed class ResourceNodesUpdatedEvent : SynchronousEvent<ResourceNodesUpdatedEvent>
    {
        public Entity<Sim> ResourceNode;

        public ResourceNodesUpdatedEvent()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ResourceNodesUpdatedEvent(Entity<Sim> resourceNode)
        {
            ResourceNode = resourceNode;
        }
    }
}
