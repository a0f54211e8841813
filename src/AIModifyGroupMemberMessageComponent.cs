using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// A group member with a change of its group pending.
    /// </summary>
    public sealed class AIModifyGroupMemberMessageComponent<TEntity> where TEntity : EntityType
    {
        public GroupModification Modification;
    }
}
