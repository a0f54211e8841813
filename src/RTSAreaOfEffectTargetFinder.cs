using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation.RTS
{
    /// <summary>
    /// The runtime finder type that AreaOfEffectAttributes names for its area search. An entity is
    /// in the area when its position lies in the shape placed at the search position and facing the
    /// search direction; entities are visited in id order, so the search is deterministic.
    /// </summary>
    public sealed class RTSAreaOfEffectTargetFinder
    {
        /// <summary>
        /// Appends a target for every living entity with a position inside the area; the caller
        /// clears the collection. The caster is not left out: friendly damage is scaled by the
        /// area's caller, not filtered here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Find(AreaOfEffectAttributes aoeAttributes, TargetFinderContext context, EntitySystem<Sim> entitySystem, Collection<Target<Sim>> targetCollectionToPopulate)
        {
            var shape = (AreaBase)aoeAttributes.Shape;
            if (shape == null || !shape.HasArea())
            {
                return;
            }

            foreach (Entity<Sim> entity in entitySystem.QueryAlive().HasAll<PositionComponent>())
            {
                Vector2 offset = entity.GetComponent<PositionComponent>().Position2 - context.SearchPosition;
                if (Contains(shape, offset, context.SearchDirection))
                {
                    targetCollectionToPopulate.Add(Target<Sim>.Create(entity));
                }
            }
        }

        /// <summary>
        /// Rects and cones start at the centre and lie along the facing unless their local offsets
        /// say otherwise; circles and rings ignore the facing. Edges count as inside.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool Contains(AreaBase shape, Vector2 offset, Orientation2 facing)
        {
            Real distanceSquared = offset.SqrMagnitude;
            switch (shape)
            {
                case AreaCircleAttributes circle:
                    return distanceSquared <= circle.Radius * circle.Radius;

                case AreaRingAttributes ring:
                    return (ring.InnerRadius * ring.InnerRadius <= distanceSquared) && (distanceSquared <= ring.OuterRadius * ring.OuterRadius);

                case AreaConeAttributes cone:
                {
                    if (distanceSquared > cone.Length * cone.Length)
                    {
                        return false;
                    }
                    // The apex itself is inside whatever the angle.
                    if (!offset.LongEnough())
                    {
                        return true;
                    }
                    Real cosine = Vector2.Dot(offset.Normalized, facing.Forward);
                    return cosine >= Real.Cos(cone.AngleInRadians * Real.OneHalf);
                }

                case AreaRectAttributes rect:
                {
                    Real along = Vector2.Dot(offset, facing.Forward);
                    Real across = -Vector2.Dot(offset, facing.Right);
                    Real alongMin = rect.LocalOffsetX == LocalOffsetX.Forward ? Real.Zero
                                  : rect.LocalOffsetX == LocalOffsetX.Center ? -rect.Length * Real.OneHalf
                                  : -rect.Length;
                    Real acrossMin = rect.LocalOffsetY == LocalOffsetY.Left ? Real.Zero
                                   : rect.LocalOffsetY == LocalOffsetY.Center ? -rect.Width * Real.OneHalf
                                   : -rect.Width;
                    return (alongMin <= along) && (along <= alongMin + rect.Length) &&
                           (acrossMin <= across) && (across <= acrossMin + rect.Width);
                }

                default:
                    return false;
            }
        }
    }
}
