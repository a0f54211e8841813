/*
 * Tier tech events: production start and end at 0 and 1, then tech added and removed at 2 and 3.
 */
using Lidgren.Network;

using Carbon.Core;
using Carbon.Core.Collections;

using static Carbon.Core.Assertion;

namespace Carbon.Simulation
{
    public enum TierTechEventID
    {
        OnProductionStart   = 0,
        OnProductionEnd     = 1,
        OnTechAdded         = 2,
        OnTechRemoved       = 3,
    }
}
