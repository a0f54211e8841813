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

        //----------------------------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            // Drops the spline reference so that a pooled instance does not keep it alive.
            DestinationPoint.ParametrizedSpline = null;
        }
    }
}
