/*
 * Data for a requirement on the faction chosen by the subject entity's owner; it holds only the
 * faction reference, which is marked required. The base RequirementValidator has no handler for
 * this type, so there it is logged and counts as satisfied.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Logging;
using Carbon.Core.Profiling;
using Carbon.Simulation.Data;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    [AttributeType]
    public class EntityCommanderOwnerFactionRequirement : RequirementBase
    {
        [RequiredReference]
        [PropertyMetadata(true, "Faction", "Faction", "Requires the entity's owner to have selected the same faction as the one indicated in this field.")]
        public Reference<FactionAttributes> Faction
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public EntityCommanderOwnerFactionRequirement()
        {
        }
    }
}
