/*
 * Base for attribute objects that each create a targeting state through GetTargetingState.
 */
using Carbon.Core;
using Carbon.Core.Types;
using Carbon.Core.Numerics;
using Carbon.Attributes;
using Carbon.Core.Map.Anchors;

using static Carbon.Core.Assertion;

namespace Carbon.Simulation.Data
{
    public abstract class TargetingStateProvider : Carbon.Attributes.ObjectBase
    {
        public abstract TargetingStateBase GetTargetingState();
    }
}
