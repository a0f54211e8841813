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
    /// An entity that produces: the abilities it produces with, and what it produces now.
    /// </summary>
    public sealed class Production
    {
        public readonly Collection<Reference<AbilityAttributes>> Abilities = new Collection<Reference<AbilityAttributes>>();
        public EntityBlueprint ActiveBlueprint;
        public int ActiveQueueQuantity;
    }
}
