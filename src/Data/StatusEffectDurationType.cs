using Carbon.Core;
using Carbon.Core.Types;
using Carbon.Core.Numerics;
using Carbon.Attributes;
using Carbon.Core.Map.Anchors;

using static Carbon.Core.Assertion;

namespace Carbon.Simulation.Data
{
    public enum StatusEffectDurationType
    {
        Indefinite  = 0,        // Stays until manually removed
        Temporary,              // Lasts for amount of time then removed
    }
}
