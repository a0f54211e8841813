/*
 * Triggers that choose a portrait animation: idle, two ability slots, UnderAttack, or
 * HQUnderAttack, valued zero to four.
 */
using Carbon.Core;
using Carbon.Core.Types;
using Carbon.Core.Numerics;
using Carbon.Attributes;
using Carbon.Core.Map.Anchors;

using static Carbon.Core.Assertion;

namespace Carbon.Simulation.Data
{
    public enum PortraitAnimationTriggerType
    {
        Idle        = 0,
        Ability1    = 1,
        Ability2    = 2,
        UnderAttack = 3,
        HQUnderAttack  = 4,
    }
}
