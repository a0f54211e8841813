using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// Where a building of the AI is placed around its anchor, and the anchor.
    /// </summary>
    public sealed class BuildingTrackingComponent
    {
        public Entity<Sim> Anchor;
        public Real MinAnchorAngleOffset;
        public Real MaxAnchorAngleOffset;
        public Real ComputedAnchorAngleOffset;
    }
}
