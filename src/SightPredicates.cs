using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    // Must be passed as a struct to ensure no heap allocation
    public struct CanSeePositionSimPredicate : ISightSimPredicate
    {
        private readonly Vector2 mPosition;

        public CanSeePositionSimPredicate(Vector2 position)
        {
            mPosition = position;
        }

        public Vector2 Position => mPosition;

        public bool Invoke(Entity<Sim> entity, Real sightRange)
        {
            return SightChecker.CanSeePosition(entity, mPosition, sightRange);
        }
    }

    /// <summary>
    /// Struct predicate for circle visibility, which avoids a heap allocation per check.
    /// </summary>
    public struct CanSeeCircleSimPredicate : ISightSimPredicate
    {
        private readonly Circle mCircle;

        public CanSeeCircleSimPredicate(Circle circle)
        {
            mCircle = circle;
        }

        public Vector2 Position => mCircle.Position;

        /// <summary>
        /// The circle is seen when any of it lies within sightRange.
        /// </summary>
        public bool Invoke(Entity<Sim> entity, Real sightRange)
        {
            return SightChecker.CanSeeCircle(entity, mCircle, sightRange);
        }
    }
}
