using System;

using Carbon.Core;
using Carbon.Core.Types;
using Carbon.Core.Numerics;
using Carbon.Attributes;
using Carbon.Core.Map.Anchors;

using static Carbon.Core.Assertion;

namespace Carbon.Simulation.Data
{
    // A powerset of capabilities that an entity can have. Often related to a weapon or ability that is equipped,
    //    or just a specific thing that the entity is capable of doing.
    [System.Flags]
    public enum EntityCapability
    {
        AttackAir   = 0x1,
        AttackGround= 0x2,
        UseStealth  = 0x4,
        IsDetector  = 0x8,
        IsSupport   = 0x10,
    }
}
