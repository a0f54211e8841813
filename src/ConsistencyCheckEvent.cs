using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// The frame's consistency check: the attributes of entities that changed, by kind, each with
    /// the attributes as they stood (the group behaviour moves members between its aggro and
    /// strafe lists on a change of their unit attributes).
    /// </summary>
    public sealed class ConsistencyCheckEvent<TEntity> : SynchronousEvent<ConsistencyCheckEvent<TEntity>> where TEntity : EntityType
    {
        public readonly ConsistencyCheckContext SimContext = new ConsistencyCheckContext();

        public ConsistencyCheckEvent()
        {
        }
    }
}
