/*
 * Broad kinds of entity, with None as zero, so a default value has no kind.
 */
using Carbon.Core;
using Carbon.Core.Types;
using Carbon.Core.Numerics;
using Carbon.Attributes;
using Carbon.Core.Map.Anchors;

using static Carbon.Core.Assertion;

namespace Carbon.Simulation.Data
{
    public enum EntityArchtype
    {
        None        = 0,
        Infantry    = 1,
        Vehicle     = 2,
        Air         = 3,
        Worker      = 4,
    }
}
