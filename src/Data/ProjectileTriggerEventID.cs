/*
 * Projectile events numbered from one, so a default zero value matches none of them.
 */
using Carbon.Core;
using Carbon.Core.Types;
using Carbon.Core.Numerics;
using Carbon.Attributes;
using Carbon.Core.Map.Anchors;

using static Carbon.Core.Assertion;

namespace Carbon.Simulation.Data
{
    public enum ProjectileTriggerEventID
    {
        OnCreated = 1,
        OnCollisionEnter,
        OnArrival,
        OnDetonation,
        OnCollisionExit
    }
}
