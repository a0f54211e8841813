/*
 * Whether a weapon's target is Clean, the zero default, or Dirty.
 */
using Carbon.Core;
using Carbon.Core.Types;
using Carbon.Core.Numerics;

using static Carbon.Core.Assertion;

namespace Carbon.Simulation
{
    public enum WeaponTargetDirtyStatus
    {
        Clean = 0,
        Dirty
    }
}
