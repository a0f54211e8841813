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
    /// A move order that keeps to a group: the position of another member it follows the path of,
    /// when it has one.
    /// </summary>
    public sealed class GuidedPathfindingOrderComponent
    {
        public bool HasReferencePosition;
        public Vector2 ReferencePosition;
    }
}
