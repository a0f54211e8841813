using Carbon.Core.Data;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// Stores a destination used when moving along a spline
    /// </summary>
    public class SplineDestinationComponent : PooledComponentBase< Sim, SplineDestinationComponent>
    {
        /// <summary>
        /// A struct field; releasing the component clears only the spline reference inside it.
        /// </summary>
        public ParametrizedSplinePoint DestinationPoint;

        /// <summary>
        /// The world destinations still to be moved onto the spline, the next one first.
        /// </summary>
        public int NumWorldDestinationsRemaining;

        /// <summary>
        /// The next world destination.
        /// </summary>
        public Carbon.Core.Numerics.Q64.Vector3 WorldDestination;

        /// <summary>
        /// The destinations are used up: the component leaves the entity.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveWorldDestinationData(Carbon.Core.Entities.Entity<Sim> entity)
        {
            NumWorldDestinationsRemaining = 0;
            entity.RemoveComponent<SplineDestinationComponent>();
            Release();
        }

        //----------------------------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            // Drops the spline reference so that a pooled instance does not keep it alive.
            DestinationPoint.ParametrizedSpline = null;
            NumWorldDestinationsRemaining = 0;
            WorldDestination = default;
        }
    }
}
