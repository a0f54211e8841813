using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    public static class Formation
    {
        /// <summary>
        /// The max number of circles in a group that we would expect to arrange at a time. If the number of circles in
        /// a group exceeds this number, we may have to reallocate data structures and go slower.
        /// </summary>
        private const int kMaxExpectedCircles = 100;
        
        /// <summary>
        /// Number of evenly spaced directions tried around the destination when placing circles.
        /// </summary>
        private const int kCardinalDirections = 16;
        
        /// <summary>
        /// Groups smaller than this are not balanced.
        /// </summary>
        private const int kMinCirclesToBalance = 3;
        
        /// <summary>
        /// Filled once by the static constructor and shared by every call.
        /// </summary>
        private static readonly Vector2[] sCardinalDirections;
        
        /// <summary>
        /// Guards the shared static state, since Arrange may run from more than one thread.
        /// </summary>
        private static readonly object sLock;
        
        private static readonly Real sOptimalGroupRadius;
        
        private static readonly Real sMaxGroupRadius;

        /// <summary>
        /// Squared forms of the group radii, so distance checks can skip a square root.
        /// </summary>
        private static readonly Real sOptimalGroupSqrRadius;

        private static readonly Real sMaxGroupSqrRadius;

        [MethodImpl(MethodImplOptions.NoInlining)]
        static Formation()
        {
            sLock = new object();

            // Evenly spaced unit directions, starting east and turning anticlockwise.
            sCardinalDirections = new Vector2[kCardinalDirections];
            for (int i = 0; i < kCardinalDirections; ++i)
            {
                Real angle = Real.TwoPi * i / kCardinalDirections;
                sCardinalDirections[i] = new Vector2(Real.Cos(angle), Real.Sin(angle));
            }

            // A group spread wider than the maximum radius is drawn in to the optimal one before
            // it is arranged.
            sOptimalGroupRadius = 4;
            sMaxGroupRadius = 8;
            sOptimalGroupSqrRadius = sOptimalGroupRadius * sOptimalGroupRadius;
            sMaxGroupSqrRadius = sMaxGroupRadius * sMaxGroupRadius;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Arrange(Collection<Circle> circles, Vector2 destination)
        {
            // The circles keep their places relative to the group's centre as the group moves to
            // the destination; circles that would overlap there are moved apart.
            if (circles.Count == 0)
            {
                return;
            }

            lock (sLock)
            {
                GroupMeasurement measurement = MeasureGroup(circles);
                if (circles.Count >= kMinCirclesToBalance && measurement.SqrRadius > sMaxGroupSqrRadius)
                {
                    Balance(circles, measurement.SqrRadius);
                }

                ArrangeTowardsDestination(circles, measurement.Center, destination);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static GroupMeasurement MeasureGroup(Collection<Circle> circles)
        {
            // The centre is the mean of the circles' centres; the radius reaches the farthest edge.
            Vector2 center = Vector2.Zero;
            for (int i = 0; i < circles.Count; ++i)
            {
                center += circles[i].Center;
            }
            center = center / circles.Count;

            Real sqrRadius = Real.Zero;
            for (int i = 0; i < circles.Count; ++i)
            {
                Real reach = (circles[i].Center - center).Magnitude + circles[i].Radius;
                sqrRadius = Real.Max(sqrRadius, reach * reach);
            }

            return new GroupMeasurement(center, sqrRadius);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Balance(Collection<Circle> circles, Real groupSqrRadius)
        {
            // Every circle is drawn towards the group's centre in the same proportion, so the group
            // keeps its shape within the optimal radius.
            Vector2 center = MeasureGroup(circles).Center;
            Real scale = sOptimalGroupRadius / Real.Sqrt(groupSqrRadius);
            for (int i = 0; i < circles.Count; ++i)
            {
                Circle circle = circles[i];
                circle.Center = center + (circle.Center - center) * scale;
                circles[i] = circle;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ArrangeTowardsDestination(Collection<Circle> circles, Vector2 centroid, Vector2 destination)
        {
            // The group's centre goes to the destination.
            Vector2 translation = destination - centroid;
            for (int i = 0; i < circles.Count; ++i)
            {
                Circle circle = circles[i];
                circle.Center += translation;
                circles[i] = circle;
            }

            // Overlaps are resolved pair by pair, the later circle giving way, until none is
            // left (or a bounded number of passes has run).
            int passes = circles.Count * kCardinalDirections;
            while (passes-- > 0 && HasIntersections(circles))
            {
                for (int i = 0; i < circles.Count; ++i)
                {
                    for (int j = i + 1; j < circles.Count; ++j)
                    {
                        if (Intersect(circles[i], circles[j]))
                        {
                            circles[j] = SolveIntersection(circles[j], circles[i], destination, j);
                        }
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Circle SolveIntersection(Circle circle, Circle otherCircle, Vector2 destination, int index)
        {
            // The circle is set beside the other one, on the side of the line from the other one to
            // the destination where it already was, so both stay as near the destination as they
            // can; a circle on that line takes the cardinal direction its index gives.
            Vector2 toLine = CalculateVectorToLine(circle.Center, otherCircle.Center, destination);
            Vector2 direction;
            if (toLine.SqrMagnitude > Real.Zero)
            {
                direction = (-toLine).Normalized;
            }
            else
            {
                Vector2 along = destination - otherCircle.Center;
                direction = along.SqrMagnitude > Real.Zero
                    ? new Vector2(-along.Y, along.X).Normalized
                    : sCardinalDirections[index % kCardinalDirections];
                if (index % 2 == 1)
                {
                    direction = -direction;
                }
            }

            circle.Center = otherCircle.Center + direction * (circle.Radius + otherCircle.Radius);
            return circle;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Vector2 CalculateVectorToLine(Vector2 point, Vector2 lineFrom, Vector2 lineTo)
        {
            // From the point to the nearest point of the line through the two points (the point
            // itself when they coincide).
            Vector2 line = lineTo - lineFrom;
            if (line.SqrMagnitude == Real.Zero)
            {
                return lineFrom - point;
            }
            Vector2 onLine = lineFrom + line * (Vector2.Dot(point - lineFrom, line) / line.SqrMagnitude);
            return onLine - point;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasIntersections(Collection<Circle> circles)
        {
            for (int i = 0; i < circles.Count; ++i)
            {
                for (int j = i + 1; j < circles.Count; ++j)
                {
                    if (Intersect(circles[i], circles[j]))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Two circles overlap when their centres are nearer than their radii together (touching
        /// circles, within a small tolerance, do not).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool Intersect(Circle circle, Circle otherCircle)
        {
            Real reach = circle.Radius + otherCircle.Radius - Real.Epsilon1;
            return reach > Real.Zero && (circle.Center - otherCircle.Center).SqrMagnitude < reach * reach;
        }

        private struct GroupMeasurement
        {
            public readonly Vector2 Center;

            public readonly Real SqrRadius;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public GroupMeasurement(Vector2 center, Real sqrRadius)
            {
                Center = center;
                SqrRadius = sqrRadius;
            }
        }
    }
}
