/*
 * Events an ability can raise: an order start and stop pair, then a begin and end pair for each
 * phase, counting up from zero.
 */
using Carbon.Core;
using Carbon.Core.Types;
using Carbon.Core.Numerics;
using Carbon.Attributes;
using Carbon.Core.Map.Anchors;

using static Carbon.Core.Assertion;

namespace Carbon.Simulation.Data
{
    public enum AbilityTriggerEventID
    {
        /// <summary>
        /// None is minus one, so a default zero value reads as OnOrderStart, not None.
        /// </summary>
        None = -1,

        OnOrderStart = 0,
        OnOrderStop,

        OnActivatedBegin,
        OnActivatedEnd,

        OnCastBegin,
        OnCastEnd,

        OnCooldownBegin,
        OnCooldownEnd,

        OnIdleBegin,
        OnIdleEnd,

        OnLockedBegin,
        OnLockedEnd,

        OnApproachBegin,
        OnApproachEnd,

        OnAutocastBegin,
        OnAutocastdEnd,
    }
}
