using System.Runtime.CompilerServices;
using Carbon.Core;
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

        /// <summary>
        /// The last destination point set on the spline for the follower.
        /// </summary>
        public ParametrizedSplinePoint LastSplinePointSet;

        /// <summary>
        /// The follower turns to face the way it moves along the spline.
        /// </summary>
        public bool OrientTowardsMovement;

        /// <summary>
        /// The follower may keep a constant velocity (free movement) rather than the spline's.
        /// </summary>
        public bool AllowConstantVelocity;

        /// <summary>
        /// The follower sets off towards a world destination even while idle.
        /// </summary>
        public bool MoveTowardsDestinationImmediately;

        /// <summary>
        /// A displacement scheduled for a later record holds the move towards a world destination
        /// until then; the default schedules none.
        /// </summary>
        public ConsistencyRecordID DisplacementToMakeOnOrAfterThisConsistencyRecordId;

        /// <summary>
        /// A component following the spline of the id.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SplineFollowingComponent Reserve(SplineID splineID)
        {
            SplineFollowingComponent component = Reserve();
            component.SplineId = splineID;
            return component;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            // Clearing the spline reference and id means a reused instance cannot keep pointing at
            // a spline from an earlier floor or entity.
            SplineId = SplineID.None;
            Spline = null;
            CurrentSplinePoint = default(ParametrizedSplinePoint);
            PreviousSplineSpeed = default(Real);
            LastSplinePointSet = default(ParametrizedSplinePoint);
            OrientTowardsMovement = false;
            AllowConstantVelocity = false;
            MoveTowardsDestinationImmediately = false;
            DisplacementToMakeOnOrAfterThisConsistencyRecordId = default(ConsistencyRecordID);
            base.OnPoolObjectReleased();
        }
    }
}
