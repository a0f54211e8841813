/*
 * How a damage modifier combines: add, remove or multiply, with Add as zero.
 */
using Carbon.Core;
using Carbon.Core.Types;
using Carbon.Core.Numerics;
using Carbon.Attributes;
using Carbon.Core.Map.Anchors;

using static Carbon.Core.Assertion;

namespace Carbon.Simulation.Data
{
    public enum DamageModifierOperator
    {
        Add      = 0,
        Remove   = 1,
        Multiply = 2,
    }
}
