/*
 * Bit flags on a target, one bit each from 0x01 to 0x10; for example 0x06 is Valid together with
 * HasTargetEntity.
 */
using System;

using Carbon.Core;
using Carbon.Core.Types;
using Carbon.Core.Numerics;

using static Carbon.Core.Assertion;

namespace Carbon.Simulation
{
    [Flags]
    public enum TargetFlags
    {
        None        = 0x00,
        UsesEntity  = 0x01,
        Valid       = 0x02,
        HasTargetEntity   = 0x04,
        HasTargetPosition = 0x08,
        HasTargetOffset   = 0x10,
    }
}
