/*
 * Fixed-point kinematics helpers for movers, all on the Q64 Real type. They cover rates from a
 * time and a top speed, stopping distance and arrival speed under constant braking, a turn radius
 * toward a point, and per-tick speed and velocity steps toward a desired value.
 * TurnAccelerationRate and TurnBrakingRate get their rates from MoverAttributes through the two
 * basic rate helpers. Every other method takes its rates as parameters. The class holds no state,
 * so the methods can be called in any order.
 */
#region ========================================================================================================================================================================================

using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

#endregion ========================================================================================================================================================================================

namespace Carbon.Simulation
{
    public static class MotionMath
    {
        #region Rates / benchmarks
        
        /// <summary>
        /// This is the rate that reaches maxSpeed from rest in accelerationTime. For example, a
        /// maxSpeed of 10 over a time of 2 gives 5. accelerationTime must be nonzero.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Real AccelerationRate(Real accelerationTime, Real maxSpeed)
            => maxSpeed / accelerationTime;
        
        /// <summary>
        /// Same formula as AccelerationRate. A brakingTime of 4 with maxSpeed 8 gives a
        /// deceleration of 2.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Real BrakingRate(Real brakingTime, Real maxSpeed)
        {
            return maxSpeed / brakingTime;
        }
        
        #endregion

        #region Mover based locomotion methods
        /// <summary>
        /// Pairs the mover's turn timing with its maximum speed, so turn rates scale with top
        /// speed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Real TurnAccelerationRate(MoverAttributes mover) => AccelerationRate(mover.TurnAccelerationTime, mover.MaximumSpeed);
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Real TurnBrakingRate(MoverAttributes mover) => BrakingRate(mover.TurnBrakingTime, mover.MaximumSpeed);
        #endregion

        #region Arrival helpers
        /// <summary>
        /// Computes (b·dt + sqrt(b²·dt² + 2·b·distance)) / 2. For example, brakingRate 2 and
        /// distance 4 give sqrt(16)/2 = 2 at deltaTime 0. At deltaTime 1 the same inputs give (2 +
        /// sqrt(20))/2 ≈ 3.24.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Real ArrivalSpeed(Real distance, Real brakingRate, Real maxSpeed, Real deltaTime)
        {
            return (brakingRate * deltaTime + (brakingRate * brakingRate * deltaTime * deltaTime + (Real.Two * brakingRate * distance)).Sqrt()) / Real.Two;
        }
        
        /// <summary>
        /// The direction is that of to minus from, and the magnitude is the ArrivalSpeed for their
        /// distance, so the speed shrinks as the gap closes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector3 ArrivalVelocity(Vector3 from, Vector3 to, Real brakingRate, Real maxSpeed, Real deltaTime)
        {
            Vector3 dir = to - from;
            return dir.Normalized * ArrivalSpeed(dir.Magnitude, brakingRate, maxSpeed, deltaTime);
        }
        
        /// <summary>
        /// Uses v² / (2·b). For example, speed 6 and brakingRate 3 give 36 / 6 = 6.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Real BrakeDistance(Real speed, Real brakingRate)
        {
            return (speed * speed) / (Real.Two * brakingRate);
        }
        
        /// <summary>
        /// Compares squared values to avoid a square root. For example, a desired magnitude of 3
        /// against maxSpeed 5 tests 9 &lt; 25. A desired speed exactly at maxSpeed counts as not
        /// braking.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsBraking(Vector3 desiredVelocity, Real maxSpeed)
        {
            return desiredVelocity.SqrMagnitude < maxSpeed * maxSpeed;
        }

        /// <summary>
        /// side is the cosine between forward and the unit direction to the destination, clamped to
        /// [-1, 1]. distance is the offset projected onto forward. The radius is the absolute value
        /// of the Rcp of TwoRcp·side²/distance, so the sign of side does not affect it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Real TurnRadius(Vector3 position, Vector3 forward, Vector3 destination)
        {
            var to = destination - position;
            var side = Real.ClampMinusOneToOne(forward.Dot(to.Normalized));
            var distance = to.Magnitude * side;

            var radiusRcp = Real.TwoRcp * side * side / distance;
            var radius = radiusRcp.Rcp().Abs();

            return radius;
        }
        #endregion

        #region Velocity
        
        /// <summary>
        /// Adds desiredDir·accelerationRate·deltaTime to the current velocity, then clamps the
        /// length to the desired speed. For example, current (4,0,0), desired (10,0,0), rate 2 and
        /// dt 1 give (6,0,0), which is under the cap of 10.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector3 DetermineNextVelocity(Vector3 currentVelocity, Vector3 desiredVelocity, Real accelerationRate, Real deltaTime)
        {
            Real speedEps = (Real)0.001;
            Real dirDotEps = (Real)1e-12; // basically "exactly opposite" in stable fixed-point space

            // A current velocity at or below 0.001 gives no dependable direction, so the desired
            // direction is used instead.
            Vector3 DeterminePreferredDir()
            {
                // If we have negligible current velocity, use desired direction.
                if (currentVelocity.SqrMagnitude <= speedEps * speedEps) return desiredVelocity.Normalized;

                return currentVelocity.Normalized;
            }

            var preferredDirection = DeterminePreferredDir();
            var desiredSpeed = desiredVelocity.Magnitude;

            Vector3 desiredDir;
            bool alreadyAtDesiredSpeed = desiredSpeed <= speedEps;

            // 1) If desired is tiny, just brake along preferred direction.
            if (alreadyAtDesiredSpeed)
            {
                desiredDir = preferredDirection;
            }
            else
            {
                var rawDesiredDir = desiredVelocity.Normalized;

                // 2) If exactly opposite, pick a continuous fallback perpendicular-ish axis.
                Real dirDot = rawDesiredDir.Dot(preferredDirection);
                // For example, current (4,0,0) and desired (-10,0,0) give a dot product of -1. The
                // step then goes along a perpendicular of (1,0,0) rather than straight back
                // through zero.
                bool desiredOpposite = dirDot <= -Real.One + dirDotEps;

                desiredDir = desiredOpposite ? preferredDirection.Perpendicular().Normalized : rawDesiredDir;
            }

            // When desiredSpeed is at or below 0.001, the clamp bounds the result by that tiny
            // speed, whatever the step added.
            var newVelocity = (currentVelocity + desiredDir * accelerationRate * deltaTime).ClampMagnitude(desiredSpeed);

            return newVelocity;
        }
        #endregion

        #region Speed

        /// <summary>
        /// Steps toward desiredSpeed without passing it. For example, current 3, desired 8, rate 2
        /// and dt 1 give min(5, 8) = 5. Current 3 with desired 2 gives max(1, 2) = 2. Equal speeds
        /// take the first branch and return the desired speed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Real DetermineNextSpeed(Real currentSpeed, Real desiredSpeed, Real accelerationRate, Real deltaTime)
        {
            return desiredSpeed >= currentSpeed
                       ? (currentSpeed + accelerationRate * deltaTime).Min(desiredSpeed)
                       : (currentSpeed - accelerationRate * deltaTime).Max(desiredSpeed);
        }
        #endregion
    }
}
