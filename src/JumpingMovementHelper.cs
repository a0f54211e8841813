using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// The velocity of a jump's flight, kept in the jumper's movement state component: launched
    /// from where the jumper stands towards the jump's target at the mover's speed, on a parabola
    /// whose peak the jump's parabolic attributes give, and bent down each tick so that the flight
    /// comes down at the target's height just as it gets there.
    /// </summary>
    public static class JumpingMovementHelper
    {
        /// <summary>
        /// The flight takes the 2D distance over the mover's speed. A jump to where the jumper
        /// stands, or by a mover without speed, has no flight: it comes down at once.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Launch(MovementStateComponent movementComponent, JumpComponent jumpComponent, Vector3 position)
        {
            movementComponent.Velocity = Vector3.Zero;
            if (!jumpComponent.Target.TryGetValidTargetPosition3(out Vector3 target))
            {
                return;
            }

            Vector2 toTarget = target.XZ - position.XZ;
            Real distance = toTarget.Magnitude;
            Real speed = movementComponent.Attributes != null ? movementComponent.Attributes.MaximumSpeed : Real.Zero;
            if (distance <= Real.Zero || speed <= Real.Zero)
            {
                return;
            }

            Real flightTime = distance / speed;
            Real peakHeight = GetPeakHeight(jumpComponent.JumpActionProvider.ParabolicAttributes, distance);

            // Rising at 4h/T under a pull of 8h/T^2 the flight peaks h over its start and is back
            // at its start's height after T; the difference to the target's height is spread
            // over the flight.
            Real verticalSpeed = (peakHeight * 4 + target.Y - position.Y) / flightTime;
            movementComponent.Velocity = new Vector3(toTarget * (speed / distance), verticalSpeed);
        }

        /// <summary>
        /// One tick of the flight: it keeps heading for the target at its launch speed, and its
        /// vertical speed falls by the pull that brings it to the target's height when it gets
        /// there. True when the flight gets to the target within the tick; the landing position
        /// is then the target (or, with the target gone, where the jumper is).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CalculateVelocity(MovementStateComponent movementComponent, JumpComponent jumpComponent, Vector3 position, Real deltaTime, out Vector3 landingPosition)
        {
            landingPosition = position;
            if (!jumpComponent.Target.TryGetValidTargetPosition3(out Vector3 target))
            {
                return true;
            }

            landingPosition = target;
            Vector3 velocity = movementComponent.Velocity;
            Vector2 toTarget = target.XZ - position.XZ;
            Real distance = toTarget.Magnitude;
            Real speed = velocity.XZ.Magnitude;
            Real timeLeft = speed > Real.Zero ? distance / speed : Real.Zero;
            if (timeLeft <= deltaTime)
            {
                return true;
            }

            Real pull = (position.Y - target.Y + velocity.Y * timeLeft) * 2 / (timeLeft * timeLeft);
            movementComponent.Velocity = new Vector3(toTarget * (speed / distance), velocity.Y - pull * deltaTime);
            return false;
        }

        /// <summary>
        /// The peak over the start: the optimal height from the optimal 2D distance on; a shorter
        /// jump peaks lower in proportion to its distance, but never under the minimum height.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Real GetPeakHeight(ParabolicAttributes parabolicAttributes, Real distance)
        {
            if (parabolicAttributes == null)
            {
                return Real.Zero;
            }

            if (distance >= parabolicAttributes.Distance2DForOptimalHeight)
            {
                return parabolicAttributes.OptimalHeight;
            }

            return Real.Max(parabolicAttributes.MinimumHeight, parabolicAttributes.OptimalHeight * distance / parabolicAttributes.Distance2DForOptimalHeight);
        }
    }
}
