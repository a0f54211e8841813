using Carbon.Core;
using Carbon.Core.Types;
using Carbon.Core.Numerics;
using Carbon.Attributes;
using Carbon.Core.Map.Anchors;

using static Carbon.Core.Assertion;

namespace Carbon.Simulation.Data
{
    public enum ConstructionLayer
    {
        None,
        Ground,
        Air,
        /// <summary>
        /// Ground that a building anchors to: a building anchored there blocks every layer.
        /// </summary>
        Anchored,
        Water,
    }
}
