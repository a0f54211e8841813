using Carbon.Core;
using Carbon.Core.Types;
using Carbon.Core.Numerics;
using Carbon.Attributes;
using Carbon.Core.Map.Anchors;

using static Carbon.Core.Assertion;

namespace Carbon.Simulation.Data
{
    /// <summary>
    /// Chooses between one weapon firing at a time and all weapons that qualify firing together.
    /// </summary>
    public enum MultiWeaponFiringPolicy
    {
        Exclusive,              // Only one weapon may fire at a time
        Concurrent              // All eligable weapons can fire at the same time
    }
}
