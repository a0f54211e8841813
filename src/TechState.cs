using Carbon.Core;
using Carbon.Core.Types;
using Carbon.Core.Numerics;

using static Carbon.Core.Assertion;

namespace Carbon.Simulation
{
    // TechState
    public enum TechState
    {
        InQueue         = 0x1,
        InProduction    = 0x2,
        Completed       = 0x4,
        Locked          = 0x8,
        // On the tree with its dependencies unlocked, not yet itself.
        Unavailable     = 0x10,
        // Unlocked: it may be researched or activated.
        Available       = 0x20,
    }
}
