/*
 * Jump phase events with ascending values spaced by ten, plus OnApexReached at 35, between
 * inflight begin and end.
 */
using Lidgren.Network;

using Carbon.Core;
using Carbon.Core.Collections;

using static Carbon.Core.Assertion;

namespace Carbon.Simulation.Data
{
    public enum JumpTriggerEventID
    {
        OnWindupBegin = 10,
        OnWindupEnd = 20,
        OnInflightBegin = 30,
        OnApexReached = 35,
        OnInflightEnd = 40,
        OnRecoveryBegin = 50,
        OnRecoveryEnd = 60,
    }
}
