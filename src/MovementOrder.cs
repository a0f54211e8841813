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
    /// A move order the group behaviour gives a unit: to its target point, with where its
    /// commander stood when the order was queued.
    /// </summary>
    public sealed class MovementOrder
    {
        public readonly Vector3 TargetPoint;
        public readonly ReferenceBox<Vector2> Origin;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public MovementOrder(Vector3 targetPoint, ReferenceBox<Vector2> origin)
        {
            TargetPoint = targetPoint;
            Origin = origin;
        }
    }
}
