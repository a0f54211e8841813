using Carbon.Core;
using Carbon.Core.Types;
using Carbon.Core.Numerics;
using Carbon.Attributes;
using Carbon.Core.Map.Anchors;

using static Carbon.Core.Assertion;

namespace Carbon.Simulation.Data
{
    public enum HarvesterTriggerEventID
    {
        OnHarvestingNodeStart = 0,
        OnHarvestingNodeEnd,
        OnCargoAdded,
        OnCargoRemoved,
        OnDroppingOffStart,
        OnDroppingOffEnd,
        /// <summary>The harvester has cargo and no drop-off of its commander to take it to.</summary>
        ResourceNodeNotFound,
        /// <summary>The harvester was queued up to (or switched to) another node.</summary>
        QueueUpToAnotherNode,
        /// <summary>The harvester's move ended in failure or found no path.</summary>
        GoalExitUnsuccessfulFailureNoPath
    }
}
