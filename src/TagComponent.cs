using System;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
    /// <summary>
    /// The tags of an entity, as the tasks' target tags are matched against them.
    /// </summary>
    public sealed class TagComponent<TEntity> where TEntity : EntityType
    {
        public TargetingHelper.EntityTag Tag;
    }
}
