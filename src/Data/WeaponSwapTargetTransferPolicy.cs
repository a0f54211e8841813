using Carbon.Core;
using Carbon.Core.Types;
using Carbon.Core.Numerics;
using Carbon.Attributes;
using Carbon.Core.Map.Anchors;

using static Carbon.Core.Assertion;

namespace Carbon.Simulation.Data
{
    public enum WeaponSwapTargetTransferPolicy
    {
        None,               // No target is preserved
        PreserveTarget,     // If possible, next weapon will use the same target
        ReacquireTarget,    // If possible, move so that a valid target is acquired
    }
}
