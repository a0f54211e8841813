using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    /// <summary>
    /// Keeps an activation group's outline: the point cloud of its members' ground positions and the
    /// convex hull around them.
    /// </summary>
    public static class ActivationGroupHelper
    {
        private sealed class PointComparer : IComparer<Vector2>
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            public int Compare(Vector2 a, Vector2 b)
            {
                int byX = a.X.CompareTo(b.X);
                return byX != 0 ? byX : a.Y.CompareTo(b.Y);
            }
        }

        private static readonly PointComparer sPointComparer = new PointComparer();

        /// <summary>
        /// Refills the point cloud with the X/Z positions of the group's members, in member order;
        /// the cloud is created on first use.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UpdatePointCloud(Entity<Sim> groupEntity, ref Collection<Vector2> pointCloud)
        {
            var members = groupEntity.GetComponent<ActivationGroupComponent>().Entities;

            if (pointCloud == null)
            {
                pointCloud = new Collection<Vector2>(members.Count);
            }

            pointCloud.Clear();
            for (int i = 0; i < members.Count; ++i)
            {
                pointCloud.Add(PositionComponent.GetPosition3(members[i]).XZ);
            }
        }

        /// <summary>
        /// Rebuilds the group's convex hull from the point cloud (monotone chain): corners counter-
        /// clockwise, points on an edge and repeated points left out. The cloud is sorted in place.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UpdateBoundingVolume(Entity<Sim> groupEntity, Collection<Vector2> pointCloud)
        {
            var hull = groupEntity.GetComponent<ActivationGroupComponent>().ConvexHull;
            hull.Clear();

            int count = pointCloud.Count;
            if (count == 0)
            {
                return;
            }

            pointCloud.Sort(sPointComparer);

            var corners = new Collection<Vector2>(2 * count);

            // Lower chain left to right, then upper chain right to left; a corner that does not
            // turn left is dropped.
            for (int pass = 0; pass < 2; ++pass)
            {
                int chainStart = corners.Count;
                for (int k = 0; k < count; ++k)
                {
                    var point = pass == 0 ? pointCloud[k] : pointCloud[count - 1 - k];
                    while (corners.Count >= chainStart + 2 && Cross(corners[corners.Count - 2], corners[corners.Count - 1], point) <= Real.Zero)
                    {
                        corners.RemoveLast();
                    }
                    corners.Add(point);
                }

                // The chain's last point starts the other chain.
                corners.RemoveLast();
            }

            // All points equal: the hull is that one point.
            if (corners.Count == 0)
            {
                corners.Add(pointCloud[0]);
            }
            else if (corners.Count == 2 && corners[0].Equals(corners[1]))
            {
                corners.RemoveLast();
            }

            for (int i = 0; i < corners.Count; ++i)
            {
                hull.Add(corners[i]);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Real Cross(Vector2 o, Vector2 a, Vector2 b)
        {
            return (a.X - o.X) * (b.Y - o.Y) - (a.Y - o.Y) * (b.X - o.X);
        }
    }
}
