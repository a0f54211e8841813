using System.Runtime.CompilerServices;
using Carbon.Core.Data;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pooling;

namespace Carbon.Simulation
{
    /// <summary>
    /// Pooled per-entity state for following a level spline; every field is reset when the
    /// component goes back to its pool.
    /// </summary>
    public sealed class SplineFollowingComponent : PooledComponentBase<Sim, SplineFollowingComponent>
    {
        public SplineID SplineId;

        public CatmullRomSpline Spline;

        public ParametrizedSplinePoint CurrentSplinePoint;

        public Real PreviousSplineSpeed;

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            // Clearing the spline reference and id means a reused instance cannot keep pointing at
            // a spline from an earlier floor or entity.
            SplineId = SplineID.None;
            Spline = null;
            CurrentSplinePoint = default(ParametrizedSplinePoint);
            PreviousSplineSpeed = default(Real);
            base.OnPoolObjectReleased();
        }
    }
}
