using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// A unit's attributes as the group behaviour reads them: whether it may take part in its
    /// group's orders.
    /// </summary>
    public sealed class UnitComponentAttributes
    {
        public bool? CanActivateGroupOrdersFeature;
    }
}
