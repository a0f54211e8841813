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
    /// A commander's tracked entities, as the AI's army production reads them.
    /// </summary>
    public sealed class EntityTrackerInfoComponent
    {
        public EntityTrackerInfoCollection EntityTrackerInfoContainer = new EntityTrackerInfoCollection();
    }
}
