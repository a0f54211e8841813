/*
 * How an entity can be detected: by sight, always hidden, always revealed, or stealth mode;
 * SightBased is zero.
 */
using Carbon.Core;
using Carbon.Core.Types;
using Carbon.Core.Numerics;
using Carbon.Attributes;
using Carbon.Core.Map.Anchors;

using static Carbon.Core.Assertion;

namespace Carbon.Simulation.Data
{
    public enum Detectability
    {
        SightBased     = 0,
        AlwaysHidden   = 1,
        AlwaysRevealed = 2,
        StealthMode    = 3,
    }
}
