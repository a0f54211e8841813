/*
 * Base for progression attribute objects, each adding its buffs into a BuffAttributes collection
 * passed in by the caller.
 */
using Carbon.Core;
using Carbon.Core.Types;
using Carbon.Core.Numerics;
using Carbon.Attributes;
using Carbon.Core.Map.Anchors;
using Carbon.Core.Collections;

using static Carbon.Core.Assertion;

namespace Carbon.Simulation.Data
{
    public abstract class ProgressionBase : Carbon.Attributes.ObjectBase
    {
        public abstract void AggregateBuffs(Collection<BuffAttributes> aggregator);
    }
}
