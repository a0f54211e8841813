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
            throw null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Arrange(Collection<Circle> circles, Vector2 destination)
        {
            throw null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static GroupMeasurement MeasureGroup(Collection<Circle> circles)
        {
            throw null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Balance(Collection<Circle> circles, Real groupSqrRadius)
        {
            throw null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ArrangeTowardsDestination(Collection<Circle> circles, Vector2 centroid, Vector2 destination)
        {
            throw null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Circle SolveIntersection(Circle circle, Circle otherCircle, Vector2 destination, int index)
        {
            throw null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Vector2 CalculateVectorToLine(Vector2 point, Vector2 lineFrom, Vector2 lineTo)
        {
            throw null;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasIntersections(Collection<Circle> circles)
        {
            throw null;
        }

        private struct GroupMeasurement
        {
            public readonly Vector2 Center;

            public readonly Real SqrRadius;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public GroupMeasurement(Vector2 center, Real sqrRadius)
            {
                throw null;
            }
        }
    }
}
