/*
 * Holds the working data of one group on a pooled component: the member entities, a strafe flag, a
 * fallback aggro target, one offset per entity and a convex polygon. The three collections are
 * built once in the constructor and stay with the pooled instance for its whole life; release
 * empties them rather than replacing them.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pipeline;
using Carbon.Core.Collections;

namespace Carbon.Simulation
{
    public sealed class ActivationGroupComponent : PooledComponentBase<Sim, ActivationGroupComponent>
    {
        /// <summary>
        /// One starting size for all three collections, so each is sized up front for a group of
        /// this many entities.
        /// </summary>
        const int kInitialActivationGroupCapacity = 300;

        public readonly Collection<Entity<Sim>> Entities;

        public bool Strafe;

        public Target<Sim> FallbackAggroTarget;

        /// <summary>
        /// Keyed by entity, so each member has at most one assigned offset.
        /// </summary>
        public readonly Dictionary<Entity<Sim>, Vector2> AssignedOffsets;
        public readonly ConvexPolygon ConvexHull;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ActivationGroupComponent()
        {
            Entities = new Collection<Entity<Sim>>(kInitialActivationGroupCapacity);
            AssignedOffsets = new Dictionary<Entity<Sim>, Vector2>(kInitialActivationGroupCapacity);
            ConvexHull = ConvexPolygon.Reserve(kInitialActivationGroupCapacity);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            // Clears the collections instead of replacing them, since they are readonly and reused
            // with the pooled instance; Strafe and FallbackAggroTarget are reset to their defaults.
            Strafe = false;
            FallbackAggroTarget = default;
            Entities.Clear();
            AssignedOffsets.Clear();
            ConvexHull.Clear();
        }
    }
}
