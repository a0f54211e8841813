/*
 * State of one trickle: elapsed time as a Q64 Real and the trickle attributes it uses.
 */
using Carbon.Core;
using Carbon.Core.Types;
using Carbon.Core.Numerics;

using static Carbon.Core.Assertion;

using Carbon.Core.Entities;

namespace Carbon.Simulation
{
    public sealed class TrickleState
    {
        public Carbon.Core.Numerics.Q64.Real         ElapsedTime; // Exists in addition to the timer
        public Carbon.Simulation.Data.TrickleAttributes Attributes;
    }
}
