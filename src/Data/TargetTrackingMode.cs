using Carbon.Core;
using Carbon.Core.Types;
using Carbon.Core.Numerics;
using Carbon.Attributes;
using Carbon.Core.Map.Anchors;

using static Carbon.Core.Assertion;

namespace Carbon.Simulation.Data
{
    public enum TargetTrackingMode
    {
        NonTracking = 0,        // The weapon decides to fire at a fixed point
        Tracking,               // The weapon is quite able to change the point to fire at
    }
}
