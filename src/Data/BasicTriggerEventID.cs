/*
 * Basic trigger events; the only one names an entity finishing construction.
 */
using Lidgren.Network;

using Carbon.Core;
using Carbon.Core.Collections;

using static Carbon.Core.Assertion;

namespace Carbon.Simulation.Data
{
    public enum BasicTriggerEventID
    {
        OnEntityFinishedConstruction = 0,
    }
}
