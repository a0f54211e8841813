using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    using System.Collections.Generic;

    /// <summary>
    /// An entity's place when it was made.
    /// </summary>
    public sealed class AttachmentTrackingComponent
    {
        public PositionComponent Embryo;
    }
}
