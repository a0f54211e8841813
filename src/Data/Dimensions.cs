/*
 * Chooses between two and three dimensions; TwoDimensional is zero and the default.
 */
using Lidgren.Network;

using Carbon.Core;
using Carbon.Core.Collections;

using static Carbon.Core.Assertion;

namespace Carbon.Simulation.Data
{
    public enum Dimensions
    {
        TwoDimensional = 0,
        ThreeDimensional = 1
    }
}
