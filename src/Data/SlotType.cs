using Lidgren.Network;

using Carbon.Core;
using Carbon.Core.Collections;

using static Carbon.Core.Assertion;

namespace Carbon.Simulation.Data
{
    public enum SlotType
    {
        Public = 0, // PvP or 2v2
        NPC = 1,    // AI players (i.e. onslaught)
    }
}
